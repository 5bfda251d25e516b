namespace SelraLor
{
	using System.Windows.Forms;

	public partial class ExportOptionsDialogue : System.Windows.Forms.Form
	{
	}
}
