using System;
using System.Drawing;

namespace BaseControl
{
    // These are the arguments used in Image Animator events.
    public class AnimationEventArgs : EventArgs
    {
        /// <summary>
        /// All three values stay writable after construction, so event handlers may change them.
        /// </summary>
        private Bitmap currentFrame;
        private int index;
        private bool isFinal;

        // Constructor that accepts a bitmap, its index and whether it is the final frame
        public AnimationEventArgs(Bitmap current, int index, bool final)
        {
            // The bitmap is kept by reference, so disposing it elsewhere affects these args.
            currentFrame = current;
            this.index = index;
            isFinal = final;
        }

        // The following properties are used to get and set
        // the contents of the eventargs
        public Bitmap CurrentFrame
        {
            get { return currentFrame; }
            set { currentFrame = value; }
        }
        public int CurrentIndex
        {
            get { return index; }
            set { index = value; }
        }
        public bool IsFinal
        {
            get { return isFinal; }
            set { isFinal = value; }
        }
    }
}
