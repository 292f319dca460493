/*
 * Unit tests for pattern parsing and sampling, marker expressions, and the SMValidator rules. They
 * construct objects directly and never run the scene.
 */
using Godot;
using Xunit;

public class PatternTests
{
    // Patterns are added under a node in a tree, as SMProject.Load does.
    private static Node Patterns(params string[] smCode)
    {
        var patterns = new Node();
        new SceneTree().Root.AddChild(patterns);
        foreach (string code in smCode) patterns.AddChild(new Pattern(code));
        return patterns;
    }

    private static float Sample(Node patterns, int index, float readAt) =>
        patterns.GetChild<Pattern>(index).SampleValue(readAt, out _);

    [Fact]
    public void PointPatternHoldsRampsAndEases()
    {
        // Durations 2+2+2+1 give length 7; marker 1/4 takes the default duration 1.
        Node patterns = Patterns("0:p:0.5,2,h|0,2,l|1,2,s|1/4");
        Assert.Equal(7f, patterns.GetChild<Pattern>(0).GetLength());
        // Beat 1.5 lies inside the first hold, which stays 0.5.
        Assert.Equal(0.5f, Sample(patterns, 0, 1.5f));
        // Beats 2–4 ramp linearly from 0 to the next value 1, so beat 3 gives 0.5.
        Assert.Equal(0.5f, Sample(patterns, 0, 3f), 4);
        // Beats 4–6 ease from 1 to 0.25, and the midpoint at beat 5 is 0.625.
        Assert.Equal(0.625f, Sample(patterns, 0, 5f), 4);
        Assert.Equal(0.25f, Sample(patterns, 0, 6.5f));
        // Beat 8, past the length of 7, samples to 0.
        Assert.Equal(0f, Sample(patterns, 0, 8f));
        // The uppercase L is accepted as linear.
        Assert.Equal(0.5f, Sample(Patterns("0:p:0,2,L|1"), 0, 1f));
    }

    [Fact]
    public void RampStartsAtItsFirstValue()
    {
        Node patterns = Patterns("0:ramp:0,1,l|1,1,l");
        // At beat 0 the ramp gives its own first value.
        Assert.Equal(0f, Sample(patterns, 0, 0f));
        Assert.Equal(0.5f, Sample(patterns, 0, 0.5f));
    }

    [Fact]
    public void BlockPatternSamplesItsPatternWrappedByTheLoop()
    {
        Node patterns = Patterns("0:ramp:0,4,l|1", "1:b:block:0,8,2");
        Assert.Equal(8f, patterns.GetChild<Pattern>(1).GetLength());
        // Beat 5 of the block reads pattern 0 at beat 1, where the 0-to-1 ramp over 4 beats gives
        // 0.25.
        Assert.Equal(Sample(patterns, 0, 1f), Sample(patterns, 1, 5f));
        Assert.Equal(0.25f, Sample(patterns, 1, 5f));
    }

    [Fact]
    public void HeaderWithTheWrongNumberOfPartsIsAnError()
    {
        // Four colon-separated parts are one too many: the pattern gets the error name and no
        // markers.
        Node patterns = Patterns("0:a:b:c:1");
        Assert.Equal("-1: error", patterns.GetChild<Pattern>(0).getDisplayName());
        Assert.Equal(0, patterns.GetChild<Pattern>(0).GetChildCount());
    }

    [Theory]
    [InlineData("0.5", 0.5f)]
    [InlineData("1/4", 0.25f)]
    [InlineData("2*0.5", 1f)]
    [InlineData("-1", -1f)]
    public void MarkerEvaluatesExpressions(string code, float value)
    {
        // The value is evaluated as an expression, and a marker given only a value lasts 1 beat.
        Assert.Equal(value, new Marker(code).GetValue());
        Assert.Equal(1f, new Marker(code).GetDuration());
    }
}

public class ValidatorTests
{
    [Theory]
    [InlineData("1", true)]
    [InlineData("1,2", true)]
    [InlineData("1,2,s", true)]
    [InlineData("1,2,s,4", false)]
    [InlineData("1,2,x", false)]
    public void PointMarker(string code, bool valid)
    {
        // One to three parts are accepted; the third must be a known easing letter, so x fails, as
        // does a fourth part.
        Assert.Equal(valid, new SMValidator().ValidatePointMarker(code));
    }

    [Theory]
    [InlineData("0,4,2", true)]
    [InlineData("0,4", false)]
    public void BlockMarker(string code, bool valid)
    {
        // A block marker needs all three numbers.
        Assert.Equal(valid, new SMValidator().ValidateBlockMarker(code));
    }

    [Theory]
    [InlineData("0:a", false)]
    [InlineData("0:a:1|2,1,l", true)]
    [InlineData("0:a:block:0,4,2", true)]
    [InlineData("0:a:line:1", false)]
    [InlineData("x:a:1", false)]
    public void Pattern(string code, bool valid)
    {
        var validator = new SMValidator { isValid = true };
        // Fails when the body is missing, when the type is line, or when the ID is not a number.
        Assert.Equal(valid, validator.ValidatePattern(code));
    }

    [Fact]
    public void ProjectNeedsAPatternsSection()
    {
        var validator = new SMValidator();
        // A patterns section is required, and a single bad marker in any pattern fails the whole
        // project.
        Assert.True(validator.ValidateSMProject("patterns{0:a:1;1:b:2} bpm{120}"));
        Assert.False(validator.ValidateSMProject("bpm{120}"));
        Assert.False(validator.ValidateSMProject("patterns{0:a:1;1:b:q}"));
    }
}
