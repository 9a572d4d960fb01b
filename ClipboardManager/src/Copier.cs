using System;
using System.Linq;
using System.Windows.Forms;

namespace ClipboardManager
{
    /// <summary>
    /// Copier class for copying and pasting pseudocode.
    /// </summary>
    [Serializable]
    public class Copier
    {
        #region Fields
        CopierTypes copierType; //Type of Copier (PseudocodeEditor or FlowchartDrawer)
        static DataFormats.Format format = null; //data format(text) for Windows

        public enum CopierTypes { PseudocodeEditor, FlowChartDrawer }; //Types of Copier
        #endregion  

        /// <summary>
        /// The type records which editor the copied content came from.
        /// </summary>
        public Copier( CopierTypes type )
        {
            copierType = type;
        }

        #region Properties
        public CopierTypes CopierType 
        {
            set { copierType = value;  }
            get { return copierType; }
        }

        //In order to pass data from one Window Form to another; differentiate the pastable data from any other data; 
        //the pastable data is of type text(custom format)                                                             
        public static DataFormats.Format Format 
        {
            get {
                // The format is created on first use and then shared by every Copier.
                if (format == null) {                                           
                    // GetFormat registers this name with Windows, so every window and running
                    // instance asking for the same string gets the same format id; changing the
                    // string stops them recognising each other's copied data.
                    format = DataFormats.GetFormat("pseudocodeapp_pseudocodeeditor");                                
                }

                return format;
            }
        }
        #endregion
    }
}
