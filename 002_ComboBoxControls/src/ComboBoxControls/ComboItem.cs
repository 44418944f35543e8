namespace ComboBoxControls {
    /// <summary>
    /// One row of an item combo box: the name it shows and the hub URL it stands for.
    /// </summary>
    public class ComboItem
    {
        public ComboItem(string name, string hubUrl)
        {
            Name = name;
            HubURL = hubUrl;
        }

        public string Name { get; set; }

        public string HubURL { get; set; }
    }
}
