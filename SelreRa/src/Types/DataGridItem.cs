namespace SelreRa.utils
{
    /// <summary>Строка таблицы параметров окна: название и значение.</summary>
    public class DataGridItem
    {
        public DataGridItem(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public string Value { get; set; }
    }
}
