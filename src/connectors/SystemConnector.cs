namespace com.jalnotro.diagnostics.connectors
{
    /// <summary>
    /// This class has no behaviour yet and is not created anywhere in the code shown.
    /// </summary>
    class SystemConnector
    {
        public SystemConnector()
        { }

        #region info_gathering

        private void GatherSystemInfo()
        {
        }
        #endregion
   }
}
