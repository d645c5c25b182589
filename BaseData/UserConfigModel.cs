using Newtonsoft.Json;

namespace BaseData
{
    /// <summary>
    /// One user's settings; the pages set them by property name (UserConfig.UpdateConfig).
    /// </summary>
    public class UserConfigModel
    {
        /// <summary>
        /// The naming template of saved models, e.g. "名称-规格".
        /// </summary>
        public string ModelName { get; set; } = "";

        /// <summary>
        /// The folder models are saved in.
        /// </summary>
        public string ModelPath { get; set; } = "";

        /// <summary>
        /// The model folder has been chosen.
        /// </summary>
        public bool IsSetModelPath { get; set; }

        /// <summary>
        /// Ask for the save place of every model.
        /// </summary>
        public bool IsAskEveryTime { get; set; }

        /// <summary>
        /// The chat font as "family,size".
        /// </summary>
        public string ChatFontStyle { get; set; } = "";

        /// <summary>
        /// The main window's "width,height" ("" for the default size).
        /// </summary>
        public string MainFormSize { get; set; } = "";

        /// <summary>
        /// The floating window's "width,height".
        /// </summary>
        public string FloatFrmSize { get; set; } = "295,330";

        /// <summary>
        /// The floating ball's "left,top".
        /// </summary>
        public string FloatFrmLocation { get; set; } = "";

        /// <summary>
        /// The password typed at this session's login; kept in memory only.
        /// </summary>
        [JsonIgnore]
        public string LoginPassword { get; set; } = "";

        /// <summary>
        /// Keep the main window on top.
        /// </summary>
        public bool TopMost { get; set; }

        /// <summary>
        /// Flash the tray icon on new messages.
        /// </summary>
        public bool Twinkle { get; set; } = true;

        /// <summary>
        /// Play a sound on new messages.
        /// </summary>
        public bool Voice { get; set; } = true;

        /// <summary>
        /// Shake the window on a nudge.
        /// </summary>
        public bool Shake { get; set; } = true;

        /// <summary>
        /// Esc shows (rather than hides) the window.
        /// </summary>
        public bool EscShow { get; set; }

        /// <summary>
        /// How links open in the page (its own number).
        /// </summary>
        public int OpenNewTab { get; set; }

        /// <summary>
        /// When the floating window shows (its own number).
        /// </summary>
        public int FloatFrmShowType { get; set; }

        /// <summary>
        /// How company resources are listed (its own number).
        /// </summary>
        public int ResCompViewType { get; set; }

        /// <summary>
        /// The model kind chosen last.
        /// </summary>
        public CreateType Createtype { get; set; }

        /// <summary>
        /// What closing the main window does.
        /// </summary>
        public ExitType Exittype { get; set; } = ExitType.MinSize;

        /// <summary>
        /// The screen capture draws its guide lines.
        /// </summary>
        public bool CutImgLine { get; set; }
    }
}
