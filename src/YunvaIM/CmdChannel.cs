/*
 * Defines the enums and callback signatures shared by the voice-messaging SDK code: command
 * channel numbers, log levels, network state, speech modes and languages, a generic one-argument
 * callback and one taking a channel plus three unsigned ids.
 */
namespace YunvaIM
{
    /// <summary>
    /// CMD_CHANNEL_LOAD and CMD_CHANNEL_BASE_TOIM are both 2, so a value of 2 cannot tell them
    /// apart when compared or turned back into a name.
    /// </summary>
    public enum CmdChannel
    {
        //SDK与基础层的通道
        CMD_CHANNEL_CONTROL = 1,
        //SDK对外的加载通道
        CMD_CHANNEL_LOAD = 2,
        //基础层向SDK通道
        CMD_CHANNEL_BASE_TOIM = 2,
        //基础层 网络类通道
        CMD_CHANNEL_NET = 3,
        //基础层 音频类通道
        CMD_CHANNEL_AUDIO = 4,
        //基础层 视频类通道
        CMD_CHANNEL_VIDEO = 5,
        //基础层 登陆类通道
        CMD_CHANNEL_LOGIN = 6,
        //基础层 语音平台类通道
        CMD_CHANNEL_VOICEPLAT = 7,
        //SDK与业务层的通道
        CMD_CHANNEL_IM = 8,
    }
    /// <summary>
    /// Only LOG_LEVEL_OFF is set explicitly; the others follow as 1, 2 and 3.
    /// </summary>
    public enum YvlogLevel { LOG_LEVEL_OFF = 0, LOG_LEVEL_DEBUG, LOG_LEVEL_INFO, LOG_LEVEL_ERROR };
    public enum YvNet { YvNetDisconnect = 0, YvNetConnect = 1 };
    //语音平台枚举值
    public enum yvspeech { speech_file = 0, speech_file_and_url = 1, speech_url = 2, speech_live=3};
    public enum Yvimspeech_language { im_speech_zn = 1, im_speech_ct = 2, im_speech_en = 3 };
    public enum yvimspeech_outlanguage { im_speechout_simplified = 0, im_speechout_traditional = 1 };

    public delegate void Callback<T>(T arg1) ;
    public delegate void YvCallBack(CmdChannel type, uint cmdid, uint parser, uint context);
}
