using FODM = TorraNor.COM.FODM;

namespace TorraNor.FODDs.vyg2FOD
{
    /// <summary>
    /// Hands the plug-in's progress on to the host's callback. Offset is added to every value, so
    /// that each file or folder reports within its own part of one range.
    /// </summary>
    class FODMCallbackForwarder : FODM.IfoCallBack
    {
        private FODM.IfoCallBack _callback = null;
        private int _offset = 0;

        public FODMCallbackForwarder(FODM.IfoCallBack callback)
        {
            _callback = callback;
        }

        public int Offset
        {
            get { return _offset; }
            set { _offset = value; }
        }

        public void StartProgress(FODM.FODM_ProgressTypes type, int min, int max)
        {
            if (_callback != null)
                _callback.StartProgress(type, min, max);
        }

        /// <summary>
        /// The host's answer: false asks the reader to stop. Without a host callback it is true.
        /// </summary>
        public bool Progress(long value)
        {
            return _callback == null || _callback.Progress(value + _offset);
        }

        public void EndProgress()
        {
            if (_callback != null)
                _callback.EndProgress();
        }
    }
}
