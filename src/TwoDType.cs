namespace DHI.Discharge.Engine
{
  /// describes the filetype of 2DmodelResults.
  public enum TwoDType { dfs2,dfsu,none,error};
}
