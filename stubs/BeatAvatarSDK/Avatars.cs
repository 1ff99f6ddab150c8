// Stand-in for the game's player avatar (BeatSaber.BeatAvatarSDK, the avatar editor) and the Zenject
// components an avatar object carries, plain: the avatar's parts are names and colours; the editor holds the
// player's saved avatar.
using UnityEngine;

namespace BeatSaber.BeatAvatarSDK
{
    public class AvatarData
    {
        public AvatarData(string headTopId, Color headTopPrimaryColor, Color headTopSecondaryColor, string glassesId, Color glassesColor, string facialHairId, Color facialHairColor,
            string handsId, Color handsColor, string clothesId, Color clothesPrimaryColor, Color clothesSecondaryColor, Color clothesDetailColor, string skinColorId, string eyesId, string mouthId)
        {
            this.headTopId = headTopId;
            this.headTopPrimaryColor = headTopPrimaryColor;
            this.headTopSecondaryColor = headTopSecondaryColor;
            this.glassesId = glassesId;
            this.glassesColor = glassesColor;
            this.facialHairId = facialHairId;
            this.facialHairColor = facialHairColor;
            this.handsId = handsId;
            this.handsColor = handsColor;
            this.clothesId = clothesId;
            this.clothesPrimaryColor = clothesPrimaryColor;
            this.clothesSecondaryColor = clothesSecondaryColor;
            this.clothesDetailColor = clothesDetailColor;
            this.skinColorId = skinColorId;
            this.eyesId = eyesId;
            this.mouthId = mouthId;
        }

        public readonly string headTopId;
        public readonly Color headTopPrimaryColor;
        public readonly Color headTopSecondaryColor;
        public readonly string glassesId;
        public readonly Color glassesColor;
        public readonly string facialHairId;
        public readonly Color facialHairColor;
        public readonly string handsId;
        public readonly Color handsColor;
        public readonly string clothesId;
        public readonly Color clothesPrimaryColor;
        public readonly Color clothesSecondaryColor;
        public readonly Color clothesDetailColor;
        public readonly string skinColorId;
        public readonly string eyesId;
        public readonly string mouthId;
    }

    /// <summary>The parts an avatar can be made of.</summary>
    public class AvatarPartsModel
    {
    }

    /// <summary>Shows an avatar: keeps the data it was last given.</summary>
    public class BeatAvatarVisualController : MonoBehaviour
    {
        private AvatarPartsModel _avatarPartsModel;

        public AvatarData avatarData { get; private set; }

        /// <summary>
        /// Only stores the data here; the game's controller also applies the chosen parts and
        /// colours to the avatar's renderers.
        /// </summary>
        public void UpdateAvatarVisual(AvatarData avatarData) => this.avatarData = avatarData;
    }
}

namespace BeatSaber.BeatAvatarAdapter.AvatarEditor
{
    using BeatSaber.BeatAvatarSDK;

    /// <summary>The player's saved avatar; none until the player makes one.</summary>
    public class AvatarDataModel
    {
        public AvatarData avatarData { get; set; }

        public AvatarData CreateDefaultAvatarData() => new AvatarData("Default", Color.white, Color.white, "None", Color.black, "None", Color.black, "Default", Color.white,
            "Default", Color.white, Color.white, Color.white, "Default", "Default", "Default");
    }

    public class BeatAvatarEditorViewController : MonoBehaviour
    {
        public AvatarDataModel _avatarDataModel = new AvatarDataModel();
        public AvatarPartsModel _avatarPartsModel = new AvatarPartsModel();
    }

    /// <summary>The avatar shown in the avatar editor.</summary>
    public class AvatarTweenController : MonoBehaviour
    {
    }
}

namespace Zenject
{
    public class DefaultGameObjectKernel : MonoBehaviour
    {
    }

    /// <summary>
    /// Empty here; in Zenject this component sets up a child container for its game object and runs
    /// its installers.
    /// </summary>
    public class GameObjectContext : MonoBehaviour
    {
    }

    /// <summary>
    /// Empty here; in Zenject this component binds the components it lists into a container.
    /// </summary>
    public class ZenjectBinding : MonoBehaviour
    {
    }

    public class ZenjectStateMachineBehaviourAutoInjecter : MonoBehaviour
    {
    }
}

public class DeactivateAnimatorOnInputFocusCapture : MonoBehaviour
{
}
