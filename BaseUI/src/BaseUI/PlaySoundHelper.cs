/*
 * Plays the embedded message sound through one shared SoundPlayer; the lock keeps concurrent
 * callers from swapping its stream during Play.
 */
using System.Media;
using evtafen.Properties;

namespace BaseUI
{
    /// <summary>
    /// 新消息提示音
    /// </summary>
    public static class PlaySoundHelper
    {
        private static readonly SoundPlayer player = new SoundPlayer();

        /// <summary>
        /// 播放新消息提示音（异步，不等待播放结束）
        /// </summary>
        public static void PlayVoice()
        {
            lock (player)
            {
                player.Stream = Resources.msgVoice;
                player.Play();
            }
        }
    }
}
