/*
 * Checks the NormalMapPlus effect by rendering small surfaces and comparing output pixels with the
 * flat normal (127, 127, 255, 255) that AssertFlat expects. Render builds a default token, sets X,
 * Y and Z if asked, and renders a source into a fresh surface over the whole image or the rects
 * given, all in one call. Rows builds the test images as two horizontal bands. The facts cover
 * strength settings, image borders, the neighbour window and images split into rects.
 */
using System.Drawing;
using PaintDotNet;
using PaintDotNet.Effects;
using Xunit;

namespace NormalMapPlus.Tests
{
    public class NormalMapPlusTests
    {
	private static readonly ColorBgra Black = ColorBgra.FromBgra(0, 0, 0, 255);
	private static readonly ColorBgra White = ColorBgra.FromBgra(255, 255, 255, 255);

	// Renders the whole image in one call, as the host does for EffectFlags.Single, or the rects given.
	private static Surface Render(Surface source, double? x = null, double? y = null, double? z = null, Rectangle[] rects = null)
	{
	    NormalMapPlus effect = new NormalMapPlus();
	    PropertyBasedEffectConfigToken token = effect.CreateDefaultToken();
	    // x alone decides whether all three are set, so a caller passing x must pass y and z too,
	    // or y.Value throws InvalidOperationException.
	    if (x.HasValue)
	    {
		token.GetProperty("X").Value = x.Value;
		token.GetProperty("Y").Value = y.Value;
		token.GetProperty("Z").Value = z.Value;
	    }
	    RenderArgs srcArgs = new RenderArgs(source);
	    // The destination starts all zero and pixels outside the rects stay so, which is why tests
	    // with rects check only pixels inside them.
	    RenderArgs dstArgs = new RenderArgs(new Surface(source.Width, source.Height));
	    effect.EnvironmentParameters = new EffectEnvironmentParameters(srcArgs.Bounds);
	    // With rects given, length is rects.Length, so every rect is rendered in the one call.
	    rects = rects ?? new Rectangle[] { srcArgs.Bounds };
	    effect.Render(token, dstArgs, srcArgs, rects, 0, rects.Length);
	    return dstArgs.Surface;
	}

	// An image whose rows from splitRow on are bottom and the rows above are top.
	private static Surface Rows(int width, int height, int splitRow, ColorBgra top, ColorBgra bottom)
	{
	    Surface surface = new Surface(width, height);
	    for (int y = 0; y < height; ++y)
		for (int x = 0; x < width; ++x)
		    surface[x, y] = y < splitRow ? top : bottom;
	    return surface;
	}

	private static void AssertFlat(ColorBgra c)
	{
	    Assert.Equal((127, 127, 255, 255), (c.R, c.G, c.B, c.A));
	}

	[Fact]
	public void FlatImageGivesTheFlatNormalWithDefaults()
	{
	    // The input alpha is 128 yet AssertFlat expects 255, so the flat output's alpha does not
	    // follow the input's.
	    ColorBgra colour = ColorBgra.FromBgra(40, 200, 90, 128);
	    Surface result = Render(Rows(4, 4, 4, colour, colour));
	    for (int y = 0; y < 4; ++y)
		for (int x = 0; x < 4; ++x)
		    AssertFlat(result[x, y]);
	}

	[Fact]
	public void StrengthYWeighsTheGreenSlope()
	{
	    // Rows 0 to 2 are black and rows 3 to 5 pure green; with Y 0 the step leaves rows 2 and 3
	    // flat, while the default Y moves their G away from 127.
	    Surface image = Rows(4, 6, 3, Black, ColorBgra.FromBgra(0, 255, 0, 255));
	    Surface withoutY = Render(image, 1.0, 0.0, 1.0);
	    Surface withY = Render(image);
	    for (int x = 0; x < 4; ++x)
	    {
		AssertFlat(withoutY[x, 2]);
		AssertFlat(withoutY[x, 3]);
		Assert.NotEqual(127, withY[x, 2].G);
		Assert.NotEqual(127, withY[x, 3].G);
	    }
	}

	[Fact]
	public void BorderRowsStandInForTheirMissingNeighbours()
	{
	    // Row 3 has black above and no row below, yet it reads flat, as it does if the missing row
	    // is taken to be row 3 itself; row 0 still shows the white-to-black step below it in G.
	    Surface result = Render(Rows(3, 4, 1, White, Black));
	    for (int x = 0; x < 3; ++x)
	    {
		Assert.NotEqual(127, result[x, 0].G);
		AssertFlat(result[x, 3]);
	    }
	}

	[Fact]
	public void WindowIsCentredOnEachPixel()
	{
	    Surface image = Rows(5, 5, 5, Black, Black);
	    image[2, 2] = White;
	    Surface result = Render(image);
	    // Both neighbours of the centre on each axis are black, so it is flat; its left and right
	    // neighbours see the white pixel on opposite sides, so their R values mirror about 127
	    // (127 + d and 127 - d sum to 254), and the same holds for G above and below.
	    AssertFlat(result[2, 2]);
	    Assert.NotEqual(127, result[1, 2].R);
	    Assert.Equal(254, result[1, 2].R + result[3, 2].R);
	    Assert.NotEqual(127, result[2, 1].G);
	    Assert.Equal(254, result[2, 1].G + result[2, 3].G);
	}

	[Fact]
	public void RectsReadTheirOwnColumnsAndTheImageRows()
	{
	    // Columns 0 and 1 are black and the rest white: every row slides onto the edge at column 1.
	    Surface columns = Rows(5, 3, 3, White, White);
	    for (int y = 0; y < 3; ++y)
		columns[0, y] = columns[1, y] = Black;
	    Surface whole = Render(columns);
	    // The rect spans columns 2 to 4, all white, and its pixels read flat, so horizontal
	    // neighbours come only from the rect's own columns; the whole render shows column 1 seeing
	    // white column 2.
	    Surface right = Render(columns, rects: new Rectangle[] { new Rectangle(2, 0, 3, 3) });
	    for (int y = 0; y < 3; ++y)
	    {
		Assert.NotEqual(127, whole[1, y].R);
		for (int x = 2; x < 5; ++x)
		    AssertFlat(right[x, y]);
	    }
	    // The host may split the image into strips; their rows still see the rows beyond them.
	    Surface image = Rows(3, 4, 2, White, Black);
	    Surface one = Render(image);
	    // The strips meet exactly at the white-to-black boundary, so matching the single render
	    // shows that each strip's edge rows read the other strip's rows.
	    Surface strips = Render(image, rects: new Rectangle[] { new Rectangle(0, 0, 3, 2), new Rectangle(0, 2, 3, 2) });
	    for (int y = 0; y < 4; ++y)
		for (int x = 0; x < 3; ++x)
		    Assert.Equal(one[x, y], strips[x, y]);
	}
    }
}
