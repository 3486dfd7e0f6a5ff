/*
 * Checks the two block bars, SeqBar and SeqBarPage, against the seeded layout 9550 for user 9590:
 * their bounds, their button captions, the viewer processes they start and when the timer moves to
 * the next block. Every test builds its form from the arguments "0", "9550", "9590", and reaches
 * private methods and fields such as DoPrepareBlockView, tSequence_Tick, lstSeqBlock and
 * htSeqBlock through reflection. Viewers that a test starts are killed in its finally block, so
 * none outlives the test. The Seed fixture supplies the database rows and makes bin/ the working
 * directory that the viewer programs start from.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AdvSeqControlBar;
using AdvSeqControlBarPage;
using Xunit;

/// <summary>
/// The bars of block buttons. Their Load waits for the viewers' MainWindowHandle, which Mono
/// never gives, so the forms are only constructed here and the launch is called directly.
/// </summary>
public class SeqBarTests : IClassFixture<Seed>
{
    /// <summary>
    /// Walks the control tree depth first and collects the Text of every Button at any depth, in
    /// Controls order, with a parent's button ahead of its children's; a control with no children
    /// gives an empty array.
    /// </summary>
    internal static string[] ButtonTexts(Control parent)
    {
        List<string> lst = new List<string>();
        foreach (Control c in parent.Controls)
        {
            if (c is Button)
                lst.Add(c.Text);
            lst.AddRange(ButtonTexts(c));
        }
        return lst.ToArray();
    }

    [Fact]
    public void SeqBar_HoldsOneButtonPerBlock_AlongTheBottomOfItsScreen()
    {
        using (SeqBar bar = new SeqBar(new[] { "0", "9550", "9590" }))
        {
            Rectangle area = Screen.AllScreens[0].WorkingArea;
            // The bar is 35 pixels high and spans the full width of the first screen's working
            // area, at its bottom: a working area of 0,0,1920,1040 gives 0,1005,1920,35.
            Assert.Equal(new Rectangle(area.X, area.Bottom - 35, area.Width, 35), bar.Bounds);
            // The captions come from block_name 'Lobby,Yard,Gate' of layout 9550, one button per
            // block in that order.
            Assert.Equal(new[] { "Lobby", "Yard", "Gate" }, ButtonTexts(bar));
        }
    }

    [Fact]
    public void SeqBar_StartsOneViewerPerBlock_OverTheScreenAboveTheBar()
    {
        using (SeqBar bar = new SeqBar(new[] { "0", "9550", "9590" }))
        {
            // Calling DoPrepareBlockView directly starts the viewers that Load would start, and
            // fills the private lstSeqBlock with their Process objects.
            typeof(SeqBar).GetMethod("DoPrepareBlockView", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(bar, null);
            List<Process> lstViewer = (List<Process>)typeof(SeqBar).GetField("lstSeqBlock", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(bar);
            try
            {
                Rectangle area = Screen.AllScreens[0].WorkingArea;
                Assert.Equal(3, lstViewer.Count);
                // Each viewer gets the first argument, then the user before the layout (the
                // reverse of the bar's own order), its block index, the view area as
                // X,Y,Width,Height less the 35-pixel bar, and "False", each quoted and followed by
                // a space; with a working area of 0,0,1920,1040, block 1 gets "0" "9590" "9550"
                // "1" "0,0,1920,1005" "False".
                for (int i = 0; i < 3; i++)
                    Assert.Equal(string.Format("\"0\" \"9590\" \"9550\" \"{0}\" \"{1},{2},{3},{4}\" \"False\" ", i, area.X, area.Y, area.Width, area.Height - 35),
                        lstViewer[i].StartInfo.Arguments);
                // A viewer that rejects these arguments and exits within 1.5 s fails the test.
                Thread.Sleep(1500);
                Assert.All(lstViewer, p => Assert.False(p.HasExited));
            }
            finally
            {
                // The kill sits in finally so that the viewers are stopped even when an assertion
                // above fails.
                foreach (Process p in lstViewer)
                    p.Kill();
            }
        }
    }

    [Fact]
    public void SeqBar_ShowsEachBlockForItsOwnDuration()
    {
        // After block 0 (2 s) block 1 (5 s) comes up on the third tick.
        using (SeqBar bar = new SeqBar(new[] { "0", "9550", "9590" }))
        {
            // The timer handler is invoked by hand with a null sender and empty arguments, as one
            // second of the timer.
            MethodInfo tick = typeof(SeqBar).GetMethod("tSequence_Tick", BindingFlags.NonPublic | BindingFlags.Instance);
            // lstBtnBlock holds the buttons in block order; the test reads Gainsboro as an
            // unmarked block and DarkGray as the block on show.
            List<Button> lstBtn = (List<Button>)typeof(SeqBar).GetField("lstBtnBlock", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(bar);
            for (int i = 0; i < 3; i++)
            {
                // The check sits inside the loop, so it proves that block 1 is still unmarked
                // before each of the first three ticks, not only at the start.
                Assert.Equal(Color.Gainsboro, lstBtn[1].BackColor);
                // No viewer runs here: raising one throws once its button is marked.
                try { tick.Invoke(bar, new object[] { null, System.EventArgs.Empty }); }
                catch (TargetInvocationException) { }
            }
            // Only the third tick marks block 1, after block 0's 2 seconds were spent on ticks one
            // and two.
            Assert.Equal(Color.DarkGray, lstBtn[1].BackColor);
        }
    }

    [Fact]
    public void SeqBarPage_HoldsOneButtonPerBlock_InItsFixedBar()
    {
        using (SeqBarPage bar = new SeqBarPage(new[] { "0", "9550", "9590" }))
        {
            // Unlike SeqBar, this bar has fixed bounds that do not depend on the screen: 700,765,
            // 700 wide and 35 high.
            Assert.Equal(new Rectangle(700, 765, 700, 35), bar.Bounds);
            Assert.Equal(new[] { "Lobby", "Yard", "Gate" }, ButtonTexts(bar));
        }
    }

    [Fact]
    public void SeqBarPage_StartsViewersForBlocks0And1_InItsFixedViewArea()
    {
        using (SeqBarPage bar = new SeqBarPage(new[] { "0", "9550", "9590" }))
        {
            // Here DoPrepareBlockView fills htSeqBlock, a Hashtable keyed by the block index, and
            // it starts viewers for only two of the three blocks.
            typeof(SeqBarPage).GetMethod("DoPrepareBlockView", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(bar, null);
            System.Collections.Hashtable htViewer = (System.Collections.Hashtable)typeof(SeqBarPage).GetField("htSeqBlock", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(bar);
            try
            {
                Assert.Equal(2, htViewer.Count);
                // The view area is the fixed 700,300,700,465, whose bottom, 300 + 465 = 765, meets
                // the top of the bar.
                for (int i = 0; i < 2; i++)
                    Assert.Equal("\"0\" \"9590\" \"9550\" \"" + i + "\" \"700,300,700,465\" \"False\" ", ((Process)htViewer[i]).StartInfo.Arguments);
                Thread.Sleep(1500);
                Assert.All(htViewer.Values.Cast<Process>(), p => Assert.False(p.HasExited));
            }
            finally
            {
                foreach (Process p in htViewer.Values)
                    p.Kill();
            }
        }
    }
}
