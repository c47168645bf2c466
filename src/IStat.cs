public enum StatType
{
    Stat,
    Bar,
    SubStat,
    SpecialStat
}

/// <summary>
/// A stat as the role-play defines it (StatData, BarData, SubStatData, SpecialStatData).
/// </summary>
public interface IStat : IDatabase
{
    StatType StatType { get; }
}

/// <summary>
/// A character's value of a stat (PlayerStats, PlayerBar, PlayerSubStat, PlayerSpecialStat).
/// </summary>
public interface IPlayerStat : IDatabase
{
    StatType StatType { get; }
}
