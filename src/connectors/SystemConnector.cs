namespace com.jalnotro.diagnostics.connectors
{
    /// <summary>
    /// This class has no behaviour yet, and nothing creates it.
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
