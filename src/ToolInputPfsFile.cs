/*
 * Holds the settings of the discharge tool, read from a PFS file whose target name is
 * "CYNORIA_Discharge". ReadData fills the 1D, 2D, cross-section and output properties from four
 * sections in turn, while writing is left entirely to the base class. TwoDFileType combines the 2D
 * include flag with the file extension to classify the 2D results. NewOutputDfs0 derives sibling
 * output paths from OutputFileName, so it relies on ReadData or a caller having set that property
 * first.
 */
using System;
using System.Linq;
using System.IO;
using DHI.SetupEditorEx.Data;

namespace DHI.Discharge.Engine
{
  ///Main input file that defines the behavior of the discharge tool.
  public class ToolInputPfsFile : DhiSePfsGlobalBase
  {
    #region members
    private FileInfo _oneDFileName;
    private bool _oneDInclude = false;
    private FileInfo _twoDFileName;
    private bool _twoDInclude = false;
    private const string DFSU = ".dfsu";
    private const string DFS2 = ".dfs2";
    private FileInfo _csFileName;
    private string _attributeName;
    private DateTime _startTime = DateTime.MinValue;
    private DateTime _endTime = DateTime.MinValue;
    private FileInfo _outputFileName;
    #endregion
    #region constructor
    /// The target name of the pfs file is always "CYNORIA_Discharge"
    public ToolInputPfsFile()
    {
      base.TargetName = "CYNORIA_Discharge";
    }
    #endregion
    #region properties
    ///Target directory
    public string Directory
    {
      get
      {
        // File.Exists returns false for null, empty or missing paths, so a directory is given only
        // for a file that is on disk.
        if (File.Exists(this.FileName))
        {
          FileInfo fi = new FileInfo(this.FileName);
          return fi.DirectoryName;
        }
        return string.Empty;
      }
    }

    /// 1D results (dfs0)
    public FileInfo OneDFileName { get { return _oneDFileName; } set { _oneDFileName = value; } }

    /// 1D results used?
    public bool OneDInclude { get { return _oneDInclude; } set { _oneDInclude = value; } }

    /// 2D results (dfs2 or dfsU)
    public FileInfo TwoDFileName { get { return _twoDFileName; } set { _twoDFileName = value; } }

    /// 2D results type.
    public TwoDType TwoDFileType
    {
      get
      {
        // The include flag wins, so with TwoDInclude false the type is none even for a valid .dfsu
        // name.
        if (!_twoDInclude)
          return TwoDType.none;
        // The extension is lower-cased before comparing, so ".DFSU" also matches; a null file name
        // makes both comparisons false and falls through to error.
        if (_twoDFileName?.Extension.ToLower() == DFSU)
          return TwoDType.dfsu;
        else if (_twoDFileName?.Extension.ToLower() == DFS2)
          return TwoDType.dfs2;
        // Reached when 2D is included but the file is missing or has another extension, for
        // example ".nc".
        return TwoDType.error;
      }
    }

    /// 2D results used?
    public bool TwoDInclude { get { return _twoDInclude; } set { _twoDInclude = value; } }

    /// CS result file (shp)
    public FileInfo CSFileName { get { return _csFileName; } set { _csFileName = value; } }

    /// CS attribute name
    public string AttributeName { get { return _attributeName; } set { _attributeName = value; } }

    /// Start time
    public DateTime StartTime { get { return _startTime; } set { _startTime = value; } }

    /// End time
    public DateTime EndTime { get { return _endTime; } set { _endTime = value; } }

    /// Output file name
    public FileInfo OutputFileName { get { return _outputFileName; } set { _outputFileName = value; } }
    #endregion
    #region methods
    ///Write data to pfs
    protected override void WriteData(IntPtr pfsRoot)
    {
      base.WriteData(pfsRoot);
    }

    /// Read data from pfs
    protected override void ReadData(IntPtr pfsHandle)
    {
      base.ReadData(pfsHandle);
      IntPtr oneDResultsSubSection = base.PfsGetSection(pfsHandle, "OneD_Results", 1);
      // Each path is read with an empty default and wrapped in a FileInfo only when non-empty, so
      // an absent entry leaves the property as it was.
      string oneDPath = base.PfsReadFilename(oneDResultsSubSection, "OneD_File_Name", 1, 1, string.Empty);
      if (oneDPath != string.Empty) { OneDFileName = new FileInfo(oneDPath); }

      // The current value is the default, so a missing key keeps false from the field initializer.
      OneDInclude = base.PfsReadParam<bool>(oneDResultsSubSection, "OneD_Include", 1, 1, OneDInclude);

      IntPtr twoDResultsSubSection = base.PfsGetSection(pfsHandle, "TwoD_Results", 1);
      string twoDPath = base.PfsReadFilename(twoDResultsSubSection, "TwoD_File_Name", 1, 1, string.Empty);
      if (twoDPath != string.Empty) { TwoDFileName = new FileInfo(twoDPath); }

      TwoDInclude = base.PfsReadParam<bool>(twoDResultsSubSection, "TwoD_Include", 1, 1, TwoDInclude);

      IntPtr csPfsSubSection = base.PfsGetSection(pfsHandle, "Cross_Sections", 1);
      string csPath = base.PfsReadFilename(csPfsSubSection, "CRS_File_Name", 1, 1, string.Empty);
      if (csPath != string.Empty) { CSFileName = new FileInfo(csPath); }
      AttributeName = base.PfsReadParam<string>(csPfsSubSection, "Attribute_Name", 1, 1, AttributeName);

      IntPtr outputSubSection = base.PfsGetSection(pfsHandle, "Output", 1);
      // Unlike the other paths, this one defaults to the pfs file's own name, so without a
      // File_Name entry the output is named after the input file.
      string outputPath = base.PfsReadFilename(outputSubSection, "File_Name", 1, 1, this.FileName);
      if (outputPath != string.Empty) { OutputFileName = new FileInfo(outputPath); }

      // A missing Start_Time or End_Time leaves DateTime.MinValue.
      StartTime = base.PfsReadParam<DateTime>(outputSubSection, "Start_Time", 1, 1, StartTime);
      EndTime = base.PfsReadParam<DateTime>(outputSubSection, "End_Time", 1, 1, EndTime);
    }
    
    /// Instantiate new output file in the location where pfs is.
    public FileInfo NewOutputDfs0(string name)
    {

      // Example: OutputFileName C:\run\result.dfs0 and name "Q" give C:\run\result_Q.dfs0. A null
      // OutputFileName throws here.
      var fileName = System.IO.Path.Combine(this.OutputFileName.DirectoryName, System.IO.Path.GetFileNameWithoutExtension(this.OutputFileName.FullName) + "_" + name + ".dfs0");
      FileInfo file = new FileInfo(fileName);

      return file;

    }
    #endregion
  }
}
