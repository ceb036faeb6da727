/*
 * Holds QFolder items and gives each added item the list's own ParentQFolder. Add and Remove share
 * a private lock. Both hide the List members rather than override them, so calls made through a
 * List<QFolder> reference skip the lock and the parent assignment.
 */
using System.Collections.Generic;

namespace Linker.SmartQDatabase
{
    /// <summary>
    /// QFolder的列表。
    /// </summary>
    public class QFolderList : List<QFolder>
    {

        /// <summary>
        /// 构造一个QFolder列表。
        /// </summary>
        public QFolderList()
        {

        }

        /// <summary>
        /// 返回父QFolder
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public QFolder ParentQFolder
        {
            set
            {
                _ParentQFolder = value;
            }
            get
            {
                return _ParentQFolder;
            }
        }
        /// <summary>
        /// 父QFolder
        /// </summary>
        private QFolder _ParentQFolder = null;



        private object _Sync = new object();

        /// <summary>
        /// 将指定的项添加到列表。
        /// </summary>
        /// <param name="item">指定的项。</param>
        public new void Add(QFolder item) 
        {
            lock (_Sync) 
            {
                base.Add(item);
                // Each item gets the parent that is current when it is added, so setting
                // ParentQFolder later leaves items already in the list unchanged.
                item.ParentQFolder = this._ParentQFolder;
            }
        }

        /// <summary>
        /// 将指定的首先匹配项从列表移除。
        /// </summary>
        /// <param name="item">指定的项。</param>
        public new void Remove(QFolder item)
        {
            lock (_Sync)
            {
                base.Remove(item);
            }
        }

    }
}
