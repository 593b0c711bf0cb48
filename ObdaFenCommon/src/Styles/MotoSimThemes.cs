namespace ObdaFen.Common.Styles
{
    /// <summary>
    /// MotoSim themes.
    /// </summary>
    public enum MotoSimThemes
    {
        /// <summary>
        /// Available UI themes.
        /// </summary>
        Light,
        Dark
    }
}
