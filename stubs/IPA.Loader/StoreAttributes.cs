// Stand-in for the mod loader's config-store attributes and converters, which tell the store how to keep a
// config property: NonNullable, UseConverter and ListConverter<T> only mark the property here; the store
// serialises the value with Newtonsoft as it is.
using System;

namespace IPA.Config.Stores.Attributes
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class NonNullableAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class UseConverterAttribute : Attribute
    {
        public UseConverterAttribute(Type converterType)
        {
            ConverterType = converterType;
        }

        public Type ConverterType { get; }
    }
}

namespace IPA.Config.Stores.Converters
{
    public sealed class ListConverter<T>
    {
    }
}
