/// <summary>
/// Shape of the file-list JSON. text holds one Entity per file, and only id and name_all are read.
/// </summary>
class ResultEntity
{
    public int zt { get; set; }
    public Entity[] text { get; set; }
    public string info { get; set; }
    public class Entity
    {
        public string icon { get; set; }
        public int t { get; set; }
        public string id { get; set; }
        public string name_all { get; set; }
        public string size { get; set; }
        public string time { get; set; }
        public string duan { get; set; }
        public int p_ico { get; set; }
    }
}
