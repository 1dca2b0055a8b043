namespace ZALVETIA.Machines
{
    /// <summary>
    /// Define and provide InternalReelsConfigs
    /// </summary>
    public enum ConfigurationSectionType
    {
        /// <summary>
        /// Define map of machine
        /// </summary>
        MachineMap = 0,

        /// <summary>
        /// Define ScatterMap
        /// </summary>
        ScatterMap,

        /// <summary>
        /// Define FreespeenMap
        /// </summary>
        FreespeenMap,

        /// <summary>
        /// Define PaytableMap
        /// </summary>
        PaytableMap,

        /// <summary>
        /// Define Bonus
        /// </summary>
        Bonus,

        // The sections other versions of the machines read.
        None,
        BaseConfiguration,
        COMMON,
        CommonGame,
        Font,
        Glb,
        IconsPaytable,
        Machine,
        MachineSpecific,
        Mechanics,
        Resource,
        Scatter,
        Scene,
        Slot,
        ThimbleGameValues,
        VideoSlots,
        video
    }
}
