namespace DHI.Discharge.Engine
{
  /// <summary>
  /// River can be crossed at different directions. This indicates the direction.
  /// </summary>
  public enum RiverCrossing { LeftToRight, RightToLeft, NotSet}
  }
