namespace SnakeSence
{
    /// <summary>
    /// 增益: buff slots, indexing SenceData's buff arrays and MissionData.payBuff / buffEffect.
    /// Slots 0..3 are the colour chains (red, yellow, blue, green; a hero's buff colour c is slot
    /// c - 1), slot 4 the bought speed buff.
    /// </summary>
    public class BonusSystem
    {
        public const int kAttack = 0;           // red
        public const int kAttackInterval = 1;   // yellow
        public const int kDefense = 2;          // blue
        public const int kCure = 3;             // green
        public const int kSpeed = 4;            // bought speed buff (payBuff[4])

        public const int Number = 5;            // all slots (payBuff has 5)
        public const int kPropItemNumber = 4;   // slots with a percentage effect (buffEffect has 4)
        public const int kMaxBuffLevel = 3;     // a bought buff's level; the HUD shows levels 1..3
    }
}
