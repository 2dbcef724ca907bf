// XML file reading, hex text and the grid helpers.
using System.IO;
using System.Windows.Forms;
using AutoUpdate;
using BeltaNix;
using FTopIntf;
using Xunit;

/// <summary>
/// Each test runs in a fresh temporary folder that the base constructor makes current, so relative
/// file names such as update.xml land there.
/// </summary>
public class MiscTests : InTempFolder
{
    [Fact]
    public void XmlFiles_ReadsByXPath()
    {
        File.WriteAllText("update.xml", "<update><version>2.1</version><files><file>a.dll</file><file>b.exe</file></files></update>");
        XmlFiles xml = new XmlFiles("update.xml");
        Assert.Equal("2.1", xml.GetNodeValue("/update/version"));
        // The path selects the single files element, yet index 1 yields b.exe, so GetNodeList is
        // expected to return that element's children rather than the matching nodes.
        Assert.Equal("b.exe", xml.GetNodeList("/update/files")[1].InnerText);
        // A path that matches nothing gives null instead of throwing.
        Assert.Null(xml.FindNode("/update/missing"));
    }

    [Fact]
    public void HexEncoding_RoundTrips()
    {
        // Encoding writes two uppercase hex digits per byte, so 0x0A becomes "0A".
        Assert.Equal("0AFF", HexEncoding.GetString(new byte[] { 0x0A, 0xFF }));
        // Decoding accepts lowercase digits as well.
        Assert.Equal(new byte[] { 0x0A, 0xFF }, HexEncoding.GetBytes("0aff"));
    }

    [Fact]
    public void COptionDB_SelectsReadsWritesAndRemovesRows()
    {
        DataGridView grid = new DataGridView();
        grid.Columns.Add("id", "id");
        grid.Columns.Add("name", "name");
        grid.Rows.Add(1, "a");
        grid.Rows.Add(2, "b");
        ContextMenuStrip menu = new ContextMenuStrip();
        COptionDB opt = new COptionDB();
        MouseEventArgs right = new MouseEventArgs(MouseButtons.Right, 1, 0, 0, 0);
        // The cell event arguments are column 1, row 1. A right click is expected to make row 1
        // current, attach the menu to the grid and return 1.
        Assert.Equal(1, opt.showRightMenu(grid, menu, new DataGridViewCellMouseEventArgs(1, 1, 0, 0, right)));
        Assert.Equal(1, grid.CurrentCell.RowIndex);
        Assert.Same(menu, grid.ContextMenuStrip);
        // The test writes "c" into row 1, column 1 and expects 2 back. RemoveRow below is also
        // expected to return 2.
        Assert.Equal(2, opt.SetColumeInfo(grid, 1, 1, "c"));
        Assert.Equal("c", opt.GetColumeInfo(grid, 1, 1));
        // The count is read first because the grid allows user-added rows by default, so
        // Rows.Count includes the empty new row and only the relative drop is checked.
        int rows = grid.Rows.Count;
        Assert.Equal(2, opt.RemoveRow(grid, 1));
        Assert.Equal(rows - 1, grid.Rows.Count);
    }
}
