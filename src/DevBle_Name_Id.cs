namespace E8conf101
{
    /// <summary>A BLE device found by a scan: its advertised name and its id.</summary>
    public class DevBle_Name_Id
    {
        public string Name;
        public string Id;
    }
}
