/*
 * Represents one document or version entry shown in the UI, with flags for current version,
 * deletion and mouse hover, plus a width for layout. Properties backed by private fields raise
 * PropertyChanged from their setters so bound views refresh. Auto-properties such as docName,
 * wholeCreator or createAt raise nothing, so changes to them only show after the view rebinds.
 * createdAtString is computed from createAt on each read.
 */
using CaldaVel.Utils;

using System;
using System.ComponentModel;

namespace CaldaVel.Entity
{
    /// 文档对象
    public class CXDoc: INotifyPropertyChanged
    {
        /// <summary>
        /// isDelVersion and the three hover flags start true, both current-version flags start
        /// false, and width starts at 150 until a caller assigns other values.
        /// </summary>
        private bool _isDelVersion = true;
        private string _imagePath;
        private string _creator;
        private string _updateAtString;
        private bool _isCurrentVersion;
        private bool _isMouseHover = true;
        private bool _isCurVersion;
        private bool _isCurMouseHover = true;
        private bool _isCurrentMouseHover = true;
        private int _width = 150;

        public string docId { get; set; }
        public string avatar { get; set; }
        public string imagePath
        {
            get { return _imagePath; }
            set
            {
                _imagePath = value;

                // 属性发生变化了
                if (PropertyChanged != null)
                {
                    // The event is raised on every assignment, even when the new value equals the
                    // old one; the string must match the property name exactly or bindings will
                    // not refresh.
                    PropertyChanged(this, new PropertyChangedEventArgs("imagePath"));
                }
            }
        }
        public string creator
        {
            get { return _creator; }
            set
            {
                _creator = value;

                // 属性发生变化了
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("creator"));
                }
            }
        }
        public string wholeCreator { get; set; }
        /// <summary>
        /// DateTime.MinValue marks an unset creation time, and createdAtString relies on that
        /// value.
        /// </summary>
        public DateTime createAt { get; set; } = DateTime.MinValue;
        public string createdAtString
        {
            get {
                // An unset time gives an empty string; any other value is formatted with
                // ConstUtil.LongDateFormat. Because createAt does not notify, a bound
                // createdAtString does not update when createAt changes later.
                if (createAt != DateTime.MinValue)
                {
                    return createAt.ToString(ConstUtil.LongDateFormat);
                }
                else
                {
                    return "";
                }
            }
        }
        public string updateAtString
        {
            get { return _updateAtString; }
            set
            {
                _updateAtString = value;

                // 属性发生变化了
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("updateAtString"));
                }
            }
        }
        public string creatorString { get; set; }
        public string docPath { get; set; }
        public string docName
        {
            get; set;
        }
         public string docNameStr { get; set;}
        public string branchId { get; set; }
        /// <summary>
        /// isCurrentVersion and isCurVersion are independent flags with separate backing fields;
        /// setting one does not change the other.
        /// </summary>
        public bool isCurrentVersion
        {
            get { return _isCurrentVersion; }
            set
            {
                // 当发生改变时，通知UI发生了改变
                _isCurrentVersion = value;

                // 属性发生变化了
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("isCurrentVersion"));
                }
            }
        }
        public DateTime? deletedAt { get; set; }
        public bool isDelVersion
        {
            get { return _isDelVersion; }
            set
            {
                // 当发生改变时，通知UI发生了改变
                _isDelVersion = value;

                // 属性发生变化了
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("isDelVersion"));
                }
            }
        }
        public bool isCurVersion
        {
            get { return _isCurVersion; }
            set
            {
                // 当发生改变时，通知UI发生了改变
                _isCurVersion = value;

                // 属性发生变化了
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("isCurVersion"));
                }
            }
        }
        public string curVerImgPath { get; set; }
        public string versionId { get; set; }
        /// <summary>
        /// Handlers receive the property name as a string and are invoked synchronously inside the
        /// setter, on the caller's thread.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// isMouseHover, isCurMouseHover and isCurrentMouseHover each have their own field and
        /// event name, so a view bound to one is unaffected by changes to the others.
        /// </summary>
        public bool isMouseHover
        {
            get { return _isMouseHover; }
            set
            {
                _isMouseHover = value;

                // 属性发生变化了
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("isMouseHover"));
                }
            }
        }

        /// 未解决的讨论数
        public int unsolvedSlideNum { get; set; }

        /// 是否当前页上的鼠标悬浮
        public bool isCurMouseHover
        {
            get { return _isCurMouseHover; }
            set
            {
                _isCurMouseHover = value;

                // 属性发生变化了
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("isCurMouseHover"));
                }
            }
        }

        public bool isCurrentMouseHover
        {
            get { return _isCurrentMouseHover; }
            set
            {
                _isCurrentMouseHover = value;

                // 属性发生变化了
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("isCurrentMouseHover"));
                }
            }
        }

        /// <summary>
        /// Defaults to 150; each set raises a width notification so bound elements pick up the new
        /// size.
        /// </summary>
        public int width
        {
            get
            {
                return _width;
            }
            set
            {
                _width = value;

                // 属性发生变化了
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("width"));
                }
            }
        }

        public CXSearchSlide slideDetail { get; set; }
    }
}
