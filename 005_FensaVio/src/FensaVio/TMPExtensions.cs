/*
 * Writes numbers, times and short strings into TextMeshPro texts without building a string, by
 * filling one shared 128-char static buffer and handing it to TMP_Text.SetCharArray. Every public
 * method writes its pieces from last to first, each piece itself reversed: first the postfix via
 * rev_cat, then the number via num2strc, which emits digits least significant first, then the
 * prefix. rev then flips the whole buffer so it reads forward, SetCharArray takes the first
 * num2str_p chars, and the cursor goes back to 0. Because the buffer and cursor are static, one
 * call must finish before the next begins, and output longer than 128 chars throws
 * IndexOutOfRangeException.
 */
using TMPro;

namespace FensaVio
{
    public static class TMPExtensions
    {
        /// <summary>
        /// Shared scratch buffer whose 128 slots cap the whole output, meaning prefix, number and
        /// postfix together.
        /// </summary>
        private static readonly char[] num2str = new char[128];
        /// <summary>
        /// Write cursor and current length. Every public method sets it back to 0 when done.
        /// </summary>
        private static int num2str_p = 0;

        /// <summary>
        /// Joins two strings. For "ab" and "cd" the buffer holds "dcba" before rev and "abcd" after
        /// it, and a null or empty part adds nothing.
        /// </summary>
        public static void SetText(this TMP_Text text, string string1, string string2)
        {
            rev_cat(string2);
            rev_cat(string1);
            rev();

            text.SetCharArray(num2str, 0, num2str_p);
            num2str_p = 0;
        }

        /// <summary>
        /// Formats whole seconds as minutes:seconds and drops the fraction. For 125.7 the cast
        /// gives 125, so seconds digit '5' and tens digit '0' are written, then ':', then minutes
        /// '2', and "50:2" reverses to "2:05". Minutes are neither padded nor capped, so 3725 gives
        /// "62:05".
        /// </summary>
        public static void SetTextTime(this TMP_Text text, float time)
        {
            num2strc((int)time % 60 % 10);
            num2strc((int)time % 60 / 10);
            rev_cat(":");
            num2strc((int)time / 60);
            rev();

            text.SetCharArray(num2str, 0, num2str_p);
            num2str_p = 0;
        }

        /// <summary>
        /// Writes the number's digits twice in a row between prefix and postfix. For 12 with "x"
        /// and "y" the buffer is "y2121x", which reverses to "x1212y".
        /// </summary>
        public static void SetTextTwice(this TMP_Text text, int number, string prefix, string postfix)
        {
            rev_cat(postfix);
            num2strc(number);
            num2strc(number);
            rev_cat(prefix);

            rev();
            text.SetCharArray(num2str, 0, num2str_p);
            num2str_p = 0;
        }


        /// <summary>
        /// Narrow types widen to int when signed and to uint when unsigned, so they reuse those
        /// paths.
        /// </summary>
        public static void SetText(this TMP_Text text, sbyte number) => SetText(text, (int)number);
        public static void SetText(this TMP_Text text, sbyte number, string prefix, string postfix) => SetText(text, (int)number, prefix, postfix);
        public static void SetText(this TMP_Text text, byte number) => SetText(text, (uint)number);
        public static void SetText(this TMP_Text text, byte number, string prefix, string postfix) => SetText(text, (uint)number, prefix, postfix);
        public static void SetText(this TMP_Text text, short number) => SetText(text, (int)number);
        public static void SetText(this TMP_Text text, short number, string prefix, string postfix) => SetText(text, (int)number, prefix, postfix);
        public static void SetText(this TMP_Text text, ushort number) => SetText(text, (uint)number);
        public static void SetText(this TMP_Text text, ushort number, string prefix, string postfix) => SetText(text, (uint)number, prefix, postfix);


        public static void SetText(this TMP_Text text, int number)
        {
            num2strc(number);
            rev();

            text.SetCharArray(num2str, 0, num2str_p);
            num2str_p = 0;
        }

        /// <summary>
        /// Order matters: the postfix goes in first because rev puts it last. For -7 with "[" and
        /// "]" the buffer holds "]7-[" and reads "[-7]".
        /// </summary>
        public static void SetText(this TMP_Text text, int number, string prefix, string postfix)
        {
            rev_cat(postfix);
            num2strc(number);
            rev_cat(prefix);

            rev();
            text.SetCharArray(num2str, 0, num2str_p);
            num2str_p = 0;
        }

        public static void SetText(this TMP_Text text, uint number)
        {
            num2strc(number);
            rev();

            text.SetCharArray(num2str, 0, num2str_p);
            num2str_p = 0;
        }
        public static void SetText(this TMP_Text text, uint number, string prefix, string postfix)
        {
            rev_cat(postfix);
            num2strc(number);
            rev_cat(prefix);

            rev();
            text.SetCharArray(num2str, 0, num2str_p);
            num2str_p = 0;
        }

        public static void SetText(this TMP_Text text, long number)
        {
            num2strc(number);
            rev();

            text.SetCharArray(num2str, 0, num2str_p);
            num2str_p = 0;
        }

        public static void SetText(this TMP_Text text, long number, string prefix, string postfix)
        {
            rev_cat(postfix);
            num2strc(number);
            rev_cat(prefix);

            rev();
            text.SetCharArray(num2str, 0, num2str_p);
            num2str_p = 0;
        }

        public static void SetText(this TMP_Text text, ulong number)
        {
            num2strc(number);
            rev();

            text.SetCharArray(num2str, 0, num2str_p);
            num2str_p = 0;
        }

        public static void SetText(this TMP_Text text, ulong number, string prefix, string postfix)
        {
            rev_cat(postfix);
            num2strc(number);
            rev_cat(prefix);

            rev();
            text.SetCharArray(num2str, 0, num2str_p);
            num2str_p = 0;
        }

        /// <summary>
        /// precision is the count of digits after the point. Those digits are truncated, not
        /// rounded.
        /// </summary>
        public static void SetText(this TMP_Text text, float number, int precision = 2)
        {
            num2strc(number, precision);
            rev();

            text.SetCharArray(num2str, 0, num2str_p);
            num2str_p = 0;
        }

        public static void SetText(this TMP_Text text, float number, string prefix, string postfix, int precision = 2)
        {
            rev_cat(postfix);
            num2strc(number, precision);
            rev_cat(prefix);

            rev();
            text.SetCharArray(num2str, 0, num2str_p);
            num2str_p = 0;
        }

        public static void SetText(this TMP_Text text, double number, int precision = 2)
        {
            num2strc(number, precision);
            rev();

            text.SetCharArray(num2str, 0, num2str_p);
            num2str_p = 0;
        }

        public static void SetText(this TMP_Text text, double number, string prefix, string postfix, int precision = 2)
        {
            rev_cat(postfix);
            num2strc(number, precision);
            rev_cat(prefix);

            rev();
            text.SetCharArray(num2str, 0, num2str_p);
            num2str_p = 0;
        }


        /// <summary>
        /// Appends the digits of the absolute value least significant first and the sign last, so
        /// rev puts '-' in front: -305 writes '5','0','3','-' and reads "-305". Zero needs its own
        /// case because the loop would otherwise write nothing.
        /// </summary>
        private static void num2strc(int num)
        {
            if (num == 0)
            {
                num2str[num2str_p++] = '0';
                return;
            }

            bool neg = num < 0;
            if (neg)
                num = -num;

            while (num > 0)
            {
                // 0x30 is the character code of '0', so adding a digit 0–9 gives '0' through '9'.
                num2str[num2str_p++] = (char)((num % 10) + 0x30);
                num /= 10;
            }

            if (neg)
                num2str[num2str_p++] = '-';
        }

        /// <summary>
        /// Same as the int version, but with no sign to handle.
        /// </summary>
        private static void num2strc(uint num)
        {
            if (num == 0)
            {
                num2str[num2str_p++] = '0';
                return;
            }

            while (num > 0)
            {
                num2str[num2str_p++] = (char)((num % 10u) + 0x30u);
                num /= 10u;
            }
        }

        private static void num2strc(long num)
        {
            if (num == 0L)
            {
                num2str[num2str_p++] = '0';
                return;
            }

            bool neg = num < 0L;
            if (neg)
                num = -num;

            while (num > 0L)
            {
                num2str[num2str_p++] = (char)((num % 10L) + 0x30L);
                num /= 10L;
            }

            if (neg)
                num2str[num2str_p++] = '-';
        }

        private static void num2strc(ulong num)
        {
            if (num == 0ul)
            {
                num2str[num2str_p++] = '0';
                return;
            }

            while (num > 0ul)
            {
                num2str[num2str_p++] = (char)((num % 10ul) + 0x30ul);
                num /= 10ul;
            }
        }

        /// <summary>
        /// Splits the value into a truncated integer part and a fraction. In the reversed buffer
        /// the fraction digits must sit before the point, with the tenths digit nearest it. So the
        /// cursor first jumps precision slots ahead and fills them backwards, then jumps past them
        /// again and appends '.', the integer digits and the sign. For 3.14159 with precision 2,
        /// '1' lands in the higher slot and '4' below it, then '.' and '3' follow, which reverses
        /// to "3.14".
        /// </summary>
        private static void num2strc(float num, int precision)
        {
            bool neg = num < 0;
            if (neg)
                num = -num;

            uint integ = (uint)num;
            float frac = num - integ;
            num2str_p += precision;
            for (int i = 0; i < precision; i++)
            {
                // Each pass moves the next decimal digit in front of the point. Because digits are
                // truncated, 2.999 with precision 2 shows "2.99".
                frac *= frac < 0f ? -10f : 10f;
                int carry = (int)frac;
                // Clamping keeps the digit within 0–9 if float error pushes the product just
                // outside that range.
                if (carry <= 0)
                    carry = 0;
                else if (carry > 9)
                    carry = 9;

                num2str[--num2str_p] = (char)(carry + 0x30);

                frac -= carry;
            }
            // The loop left the cursor where it started, so this skips past the fraction digits.
            // With precision 0 no digits are written, but '.' still is, giving for example "3.".
            num2str_p += precision;
            num2str[num2str_p++] = '.';

            num2strc(integ);

            if (neg)
                num2str[num2str_p++] = '-';
        }

        /// <summary>
        /// Same layout as the float version, with a ulong integer part to cover double's wider
        /// range.
        /// </summary>
        private static void num2strc(double num, int precision)
        {
            bool neg = num < 0;
            if (neg)
                num = -num;

            ulong integ = (ulong)num;
            double frac = num - integ;
            num2str_p += precision;
            for (int i = 0; i < precision; i++)
            {
                frac *= frac < 0 ? -10 : 10;
                int carry = (int)frac;
                if (carry <= 0)
                    carry = 0;
                else if (carry > 9)
                    carry = 9;

                num2str[--num2str_p] = (char)(carry + 0x30);

                frac -= carry;
            }
            num2str_p += precision;
            num2str[num2str_p++] = '.';

            num2strc(integ);

            if (neg)
                num2str[num2str_p++] = '-';
        }

        /// <summary>
        /// Appends a string last char first so that the final rev restores its order. Null or empty
        /// adds nothing, so prefix and postfix may be null.
        /// </summary>
        private static void rev_cat(string str)
        {
            if (str == null || str.Length == 0)
                return;

            for (int i = str.Length - 1; i >= 0; i--)
                num2str[num2str_p++] = str[i];
        }

        /// <summary>
        /// Reverses the first num2str_p chars in place by swapping each position k in the first
        /// half with num2str_p-1-k. For length 5 it swaps 1 with 3, then 0 with 4, and leaves the
        /// middle char alone. Chars past the cursor are untouched.
        /// </summary>
        private static void rev()
        {
            for (int k = num2str_p / 2 - 1; k >= 0; k--)
            {
                int j = num2str_p - 1 - k;//which idx from the end
                char p = num2str[k];
                num2str[k] = num2str[j];
                num2str[j] = p;
            }
        }
    }
}
