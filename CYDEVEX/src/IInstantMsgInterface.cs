namespace CYDEVEXDemo_CSharp
{
    /// <summary>
    /// Receives messages and the results of sending, withdrawing and voice playing.
    /// </summary>
    public interface IInstantMsgInterface
    {
        /// <summary>A text message arrived.</summary>
        void onReceiveInstanceTextMessage(ECMessage message);

        /// <summary>A file message arrived.</summary>
        void onReceiveInstanceAttachMessage(ECMessage message);

        /// <summary>The service's answer to a sent text: 200, or the reason it was refused.</summary>
        void onSendInstanceReportMessage(int reason, ECMessage message);

        /// <summary>The service's answer to a sent file.</summary>
        void onSendInstanceAttachMessage(int reason, ECMessage msg);

        /// <summary>The answer to a withdraw, with its match key: 200, or 580033 after two minutes.</summary>
        void onWithDrawMessage(uint matchKey, int reason);

        /// <summary>A voice file finished playing or was stopped.</summary>
        void onFinishedPlaying(string VoipOrGroupid);

        /// <summary>Recording level.</summary>
        void onRecordingAmplitude(double amplitude, string VoipOrGroupid);

        /// <summary>A recording reached its time limit.</summary>
        void onRecordingTimeOut(int ms, string VoipOrGroupid);
    }
}
