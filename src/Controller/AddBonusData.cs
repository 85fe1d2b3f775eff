namespace Controller
{
    /// <summary>
    /// Use struct instead of class, because struct doesn't 
    /// produce heap allocation, reduce garbage pressure and reduce GC time
    /// </summary>
    public struct AddBonusData
    {
        /// <summary>
        /// False only for default(AddBonusData). Every constructed value sets it to true, which
        /// separates "no bonus" from a real one.
        /// </summary>
        public readonly bool isNotEmpty;

        public readonly int lastTouchedTableauId;

        public readonly float addAmount;

        public AddBonusData(int lastTouchedTableauId, float addAmount)
        {
            isNotEmpty = true;
            this.lastTouchedTableauId = lastTouchedTableauId;
            this.addAmount = addAmount;
        }
    }
}
