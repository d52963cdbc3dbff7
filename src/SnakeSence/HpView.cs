namespace SnakeSence
{
    public class HpView
    {
        /// <summary>
        /// 颜色: the 1-based buff colours of AvatarAttributes column 11 (Avatar.buffColor).
        /// </summary>
        public class Color
        {
            public const int kRed = 1;          // attack
            public const int kYellow = 2;       // attack interval
            public const int kBlue = 3;         // defense
            public const int kGreen = 4;        // cure
        }
    }
}
