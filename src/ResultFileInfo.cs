namespace DHI.Discharge.Engine
{
  /// <summary>
  /// class describing the input path to the dataextraction as well as the item number. 
  /// </summary>
  public class ResultFileInfo
  {
    public string FileName
    {
      get;
      set;
    }
    public int Item
    {
      get;
      set;
    }
    /// <summary>
    /// Defaults are an empty name and item 0.
    /// </summary>
    public ResultFileInfo()
    {
      FileName = string.Empty;
      Item = 0;
    }
  }
  }
