/// <summary>
/// Shape of the link-request JSON; dom and url form the download address.
/// </summary>
class UrlEntity
{
    public int zt { get; set; }
    public string dom { get; set; }
    public string url { get; set; }
    public int inf { get; set; }
}
