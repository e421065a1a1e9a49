using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Civil.DatabaseServices;
using Civil3DSample;
using Xunit;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

// Commands and PointConverter keep state in static fields, so every job test stays in this one class.
public class CommandsTests
{
    /// <summary>
    /// Goes four folders up from the test binaries to the folder that holds stubs/ and example/.
    /// </summary>
    static readonly string Root = Path.Combine(AppContext.BaseDirectory, "../../../..");

    static CommandsTests() => Environment.SetEnvironmentVariable("IW360_DATA", Path.Combine(Root, "stubs/iw360.json"));

    /// <summary>
    /// Answers are separated by newlines. Once they run out, ReadLine returns null and the next
    /// prompt cancels, so a command can never wait on the console.
    /// </summary>
    static string Run(Database drawing, Action command, string answers)
    {
        var output = new StringWriter();
        Application.DocumentManager.MdiActiveDocument = new Document(new Editor(new StringReader(answers), output), drawing);
        command();
        return output.ToString();
    }

    static Database Drawing() => Database.Load(Path.Combine(Root, "example/drawing.json"));

    static ObjectId ParcelStyle(Database drawing) => drawing.Objects.OfType<Parcel>().Single().StyleId;

    [Fact]
    public void TestParcelSetsFirstParcelStyle()
    {
        Database drawing = Drawing();
        Run(drawing, Commands.CmdTestParcel, "3\n");
        Assert.Equal(new ObjectId(1), ParcelStyle(drawing));
    }

    [Theory]
    [InlineData("2\n")]
    [InlineData("\n")]
    public void TestParcelWithoutParcelChangesNothing(string answer)
    {
        Database drawing = Drawing();
        Run(drawing, Commands.CmdTestParcel, answer);
        // An answer of 2 and an empty line that cancels the prompt must both leave the parcel on
        // its stored style, handle 2.
        Assert.Equal(new ObjectId(2), ParcelStyle(drawing));
    }

    [Fact]
    public void ImportMakesAlignmentOfEachListedLineStringRoad()
    {
        Database drawing = Drawing();
        string output = Run(drawing, Commands.CmdImportIW360Alignment, "0\n3\n1\n0\n");
        Assert.Contains("2 - Empty Site", output);
        Assert.Contains("3 - Mill Street (ID: 104)", output);
        Assert.DoesNotContain("Ferry Lane", output);
        var alignments = drawing.Objects.OfType<Alignment>().ToList();
        Assert.Equal(new[] { "River Road", "Mill Street" }, alignments.Select(a => a.Name));
        Assert.Equal(("0", "Basic", "Major and Minor only"), (alignments[0].Layer, alignments[0].StyleName, alignments[0].LabelSetName));
        // The last argument compares to one decimal place.
        Assert.Equal(500000.0, alignments[0].Vertices[0].X, 1);
        Assert.Equal(4982950.4, alignments[0].Vertices[0].Y, 1);
        Assert.Empty(drawing.Objects.OfType<Polyline>());
    }

    [Fact]
    public void ImportReportsExistingAlignmentAndModelWithoutRoads()
    {
        Database drawing = Drawing();
        drawing.CoordinateSystemCode = "UTM84-10S";
        Run(drawing, Commands.CmdImportIW360Alignment, "1\n1\n");
        // The Y value is 10,000,000 higher than in the northern case above, which is the false
        // northing UTM uses for southern zones.
        Assert.Equal(14982950.4, drawing.Objects.OfType<Alignment>().Single().Vertices[0].Y, 1);
        // The same answers again hit the duplicate-name check in Alignment.Create. It throws
        // before the polyline is erased, so one alignment and one polyline remain.
        string again = Run(drawing, Commands.CmdImportIW360Alignment, "1\n1\n");
        Assert.Contains("Could not create River Road: ", again);
        Assert.Single(drawing.Objects.OfType<Alignment>());
        Assert.Single(drawing.Objects.OfType<Polyline>());
        // The model listed as 2 has no road items.
        Assert.EndsWith("Could not load roads. Please try again.", Run(drawing, Commands.CmdImportIW360Alignment, "2\n"));
    }
}
