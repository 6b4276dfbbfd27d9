// The quality presets QualitySettings applies (UserSettings keys Low/Normal/High).
public enum QualityPresetEnum
{
    low = 0,
    normal = 1,
    high = 2,
}
