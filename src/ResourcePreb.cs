/// <summary>
/// Keys of the prefabs that ResourceReference registers and ResourceLoadManager instantiates.
/// </summary>
public enum ResourcePreb
{
    Dialog,
    DialogMission,
    RequestMessage,
    RequestMp,
    SealUnlock,
    InvokeAnim,
    OwlAnim,
    OwlDialog,
    NewCardScene,
    RankInfo,
    TouchEffect
}
