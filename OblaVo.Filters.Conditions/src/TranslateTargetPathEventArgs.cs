/*
 * Carries a SimpleCondition and a target path to an event handler, which may replace TargetPath;
 * Modified then reports whether a different path was assigned.
 */
using System;
using OblaVo.Filters.Conditions;

namespace OblaVo.Filters.Conditions
{
    public sealed class TranslateTargetPathEventArgs : EventArgs
    {
        private bool mModified = false;
        private string mTargetPath = null;

        public TranslateTargetPathEventArgs(SimpleCondition condition, string targetPath, bool crop = false)
        {
            this.Condition = condition;
            mTargetPath = targetPath;
            this.Crop = crop;
        }

        public SimpleCondition Condition
        {
            get;
            private set;
        }

        public string TargetPath
        {
            set
            {
                // The constructor writes the field directly, so only later assignments count, and
                // once set, Modified stays true even if the first path is assigned back.
                if (mTargetPath != value) mModified = true;
                mTargetPath = value;
            }
            get { return mTargetPath; }
        }

        public string OriginalPath
        {
            get;
            set;
        }

        public bool Crop
        {
            get;
            set;
        }

        public bool Modified
        {
            get { return mModified; }
        }
    }
}
