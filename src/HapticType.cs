/// <summary>
/// Kinds of haptic feedback: three impact strengths and three notification outcomes, numbered 0 to
/// 5.
/// </summary>
public enum HapticType
{
    ImpactLight = 0,
    ImpactMedium = 1,
    ImpactHeavy = 2,
    NotificationSuccess = 3,
    NotificationWarning = 4,
    NotificationFailure = 5
}
