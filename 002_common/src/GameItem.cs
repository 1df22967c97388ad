/*
 * Holds one game's settings: its executable name, display name, render mode, HP flag, and active,
 * selected and debug-deleted states. The constructors fill these fields, clone copies them between
 * items, and the comparison operators order items by display name alone. The license flag for HP
 * is stored once for the whole class, not per item, and the single-GPU query is passed straight to
 * native code.
 */
using System;

namespace common
{
    public class GameItem
    {
        // Global & Static Decl.
        private String m_exactName;
        private String m_friendlyName;
        private ERenderMode m_renderMode;
        private bool m_isHPOn;
        private bool _isGameActive;
        private bool _isSelected;
        /// <summary>
        /// Shared by every GameItem, so setting IsHPEnabledByLicense through any one item changes
        /// the value seen by all items.
        /// </summary>
        public static bool s_isHPEnabledByLicense = false;
        private bool m_checkedAsDeleted;
        // Member Func. & Constructor

        public GameItem()
        {
            // Starts with empty names and an unknown render mode, while IsGameActive and the
            // deleted flag keep their default of false.
            ExactName = "";
            FriendlyName = "";
            RenderMode = ERenderMode.e_rm_unknown;
            IsHPOn = false;
            IsGameSelected = false;
        }


        public GameItem
        (
            String exeName,
            String friendlyName,
            ERenderMode mode, bool isHPOn, bool isActive
        )
        {
            ExactName = exeName;
            FriendlyName = friendlyName;
            RenderMode = mode;
            IsHPOn = isHPOn;
            IsGameActive = isActive;
            // Selection is never taken from the arguments, so every new item starts unselected.
            IsGameSelected = false;
        }

        public bool IsGameActive 
        { 
            get
            {
                return _isGameActive;
            }
            set 
            {
                _isGameActive = value;
            } 
        }
        
        public String ExactName 
        {
            get
            {
                return m_exactName;
            }
            set
            {
                m_exactName = value;
            }
        }

        public String FriendlyName 
        {
            get
            {
                return m_friendlyName;
            }
            set
            {
                m_friendlyName = value;
            }
        }

        public ERenderMode RenderMode 
        {
            get
            {
                return m_renderMode;
            }
            set
            {
                m_renderMode = value;
            }
        }
        public bool IsHPOn 
        {
            get
            {
                return m_isHPOn;
            }
            set
            {
                m_isHPOn = value;
            }
        }

        public bool IsDmode
        {
            get
            {
                return (RenderMode == ERenderMode.e_rm_DMode);
            }
            // The assigned value is ignored: assigning either true or false switches RenderMode to
            // DMode, and this property cannot clear it.
            set
            {
                RenderMode = ERenderMode.e_rm_DMode;
            }
        }

        public bool IsImode 
        {
            get
            {
                return (RenderMode == ERenderMode.e_rm_IMode);
            }
            // As with IsDmode, any assignment, even false, sets RenderMode to IMode.
            set
            {
                RenderMode = ERenderMode.e_rm_IMode;
            }
        }
        public bool IsGameSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
            }
        }

        public bool IsHPEnabledByLicense
        {
            get
            {
                return s_isHPEnabledByLicense;
            }
            set
            {
                s_isHPEnabledByLicense = value;
            }
        }

        // For debug usage: mark that the item has been deleted
        // but still want to see how will it affect other process
        // once it's deleted
        public bool IsCheckdAsDeleted
        {
            get
            {
                return m_checkedAsDeleted;
            }
            set
            {
                m_checkedAsDeleted = value;
            }
        }

        public bool singleGPUDescriptor
        {
            get
            {
                // Asked of native code on every read; the item caches nothing.
                return NativeMethods.singleGPUDescriptor();
            }
        }

        /// <summary>
        /// Copies names, render mode, HP flag and active state from y, and leaves this item's
        /// selection and deleted flag as they were.
        /// </summary>
        public void clone(GameItem y)
        {
            this.ExactName = y.ExactName;
            this.FriendlyName = y.FriendlyName;
            this.RenderMode = y.RenderMode;
            this.IsHPOn = y.IsHPOn;
            this.IsGameActive = y.IsGameActive;
        }

        public static bool operator >(GameItem x, GameItem y)
        {
            // Ordering uses only FriendlyName, compared with the culture-sensitive String.Compare;
            // for example "Alpha" against "Beta" gives a negative result, so Alpha < Beta is true
            // and Alpha > Beta is false.
            int sortDesc = String.Compare(x.FriendlyName, y.FriendlyName);
            return (sortDesc > 0) ;
        }

        public static bool operator <(GameItem x, GameItem y)
        {
            int sortDesc = String.Compare(x.FriendlyName, y.FriendlyName);
            return (sortDesc < 0) ;
        }

        public static bool operator >=(GameItem x, GameItem y)
        {
            // Defined as the negation of the strict operator, so two items with equal friendly
            // names are both >= and <= each other.
            return !(x < y);
        }

        public static bool operator <=(GameItem x, GameItem y)
        {
            return !(x > y);
        }
    }
}
