using System.Windows.Forms;
using ClipboardManager;
using Xunit;

namespace Tests
{
    public class CopierTests
    {
        [Fact]
        public void CopierTravelsOnTheClipboardUnderItsFormat()
        {
            Clipboard.SetDataObject(new DataObject(Copier.Format.Name, new Copier(Copier.CopierTypes.FlowChartDrawer)));

            // Reading under the same format name it was stored under gives back the copier;
            // another name gives null.
            Assert.Equal(Copier.CopierTypes.FlowChartDrawer, ((Copier)Clipboard.GetData(Copier.Format.Name)).CopierType);
        }
    }
}
