using ESBasic;

namespace SOLTADEX.Passive
{
    /// <summary>
    /// Chooses which audio sources feed capture; the Both modes mix two of them.
    /// </summary>
    public enum AudioInputMode
    {
        OnlyMicrophone = 0,
        OnlyExtendAudioCapturer,
        BothSoundcardAndMicrophone,
        BothExtendAndMicrophone
    }

    /// <summary>
    /// DecibelTopN keeps only the N loudest speakers, while All mixes everyone.
    /// </summary>
    public enum AudioMixedStrategy
    {
        All = 0,
        DecibelTop1,
        DecibelTop2,
        DecibelTop3,
        // The client's name for mixing the two loudest speakers.
        TwoChannelsMix = DecibelTop2
    }

    /// <summary>
    /// The three rate-control modes an encoder can use.
    /// </summary>
    public enum BitrateControlType
    {
        CQP = 0,
        CRF,
        ABR
    }

    /// <summary>
    /// With P2PChannelFirst a direct peer channel is tried first.
    /// </summary>
    public enum ChannelMode
    {
        P2PDisabled = 0,
        P2PChannelFirst
    }

    /// <summary>
    /// The EnumDescription text on each value is the message shown to users.
    /// </summary>
    public enum ConnectResult
    {
        [EnumDescription("成功")]
        Succeed = 0,
        [EnumDescription("连接超时")]
        Timeout,
        [EnumDescription("对方不在线")]
        TargetUserOffline,
        [EnumDescription("设备无效")]
        DeviceInvalid,
        [EnumDescription("设备未就绪")]
        OwnerNotInitialized,
        [EnumDescription("异常")]
        ExceptionOccured,
        [EnumDescription("自己已掉线")]
        SelfOffline,
        [EnumDescription("与服务器连接已断开")]
        ChannelUnavailable,
        [EnumDescription("重复连接")]
        CantConnectRepeatly,
        [EnumDescription("未授权")]
        DeviceUnauthorized,
        [EnumDescription("设备被占用")]
        DeviceInUsing,
        [EnumDescription("对方拒绝")]
        OwnerReject,
        [EnumDescription("试用时长限制")]
        TryMinutesLimit,
        [EnumDescription("不支持多对多")]
        DontSupportMtoM,
        // The client's name for Succeed.
        [EnumDescription("成功")]
        Success = Succeed
    }

    /// <summary>
    /// Separates a side going offline from a side choosing to disconnect.
    /// </summary>
    public enum ConnectorDisconnectedType
    {
        GuestOffline = 0,
        OwnerOffline,
        GuestActiveDisconnect,
        OwnerActiveDisconnect,
        TrialTimeout
    }

    /// <summary>
    /// A connector's connection to its owner's device.
    /// </summary>
    public enum ConnectionState
    {
        Disconnected = 0,
        Connecting,
        Connected
    }

    public enum DeviceState
    {
        Normal = 0,
        NotExist,
        InUsing,
        Invalid
    }

    /// <summary>
    /// Ordered from never discarding frames up to discarding whenever needed.
    /// </summary>
    public enum FrameDisardedMode
    {
        DontDiscard = 0,
        DiscardALittle,
        DiscardStandard,
        DiscardWhenNeed
    }

    /// <summary>
    /// _Unknown is 0, so a default value means the GPU vendor was not detected.
    /// </summary>
    public enum GpuType
    {
        _Unknown = 0,
        Virtual,
        NVIDIA,
        Intel,
        AMD
    }

    public enum LineArrowStyle
    {
        None = 0,
        Direction,
        Bidirection
    }

    public enum SoltadexCursor
    {
        Default = 0,
        Arrow,
        Ibeam,
        Wait,
        Cross,
        SizeAll,
        SizeWE,
        SizeNS,
        SizeNWSE,
        SizeNESW,
        No,
        Hand,
        VSplit,
        HSplit
    }

    /// <summary>
    /// Values match Windows virtual-key codes, for example Escape is 27 and A is 65.
    /// </summary>
    public enum SoltadexKeys
    {
        Tab = 9,
        Escape = 27,
        Left = 37,
        Up = 38,
        Right = 39,
        Down = 40,
        Delete = 46,
        A = 65,
        C = 67,
        V = 86,
        X = 88
    }

    /// <summary>
    /// Sets how a frame is fitted into its drawing area.
    /// </summary>
    public enum VideoDrawMode
    {
        Origin = 0,
        Fill,
        Scale,
        ScaleToFill,
        // The client's names: a desktop camera's picture fills its tile (aspect kept, cut to fit);
        // a phone's or tablet's upright picture is shown whole.
        DrawBigScreen = ScaleToFill,
        DrawSmallScreen = Scale
    }
}
