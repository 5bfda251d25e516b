namespace SWX3DPartSupplyUtils
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Opens AxHost's protected conversion from an OLE picture to a System.Drawing image.
    /// </summary>
    public class IPictureDispHost : AxHost
    {
        private IPictureDispHost() : base(null)
        {
        }

        public static new Image GetPictureFromIPicture(object picture)
        {
            return AxHost.GetPictureFromIPicture(picture);
        }
    }
}
