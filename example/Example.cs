// Plays the host's part: opens a PNG, sets X, Y and Z, renders the effect over the whole image in
// one call and saves the result as a PNG. BigGustave reads and writes the PNG files.
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using BigGustave;
using PaintDotNet;
using PaintDotNet.Effects;

namespace NormalMapPlus.Example
{
    public static class Program
    {
	public static int Main(string[] args)
	{
	    if (args.Length != 2 && args.Length != 5)
	    {
		Console.Error.WriteLine("usage: input.png output.png [X Y Z]");
		return 2;
	    }
	    NormalMapPlus effect = new NormalMapPlus();
	    PropertyBasedEffectConfigToken token = effect.CreateDefaultToken();
	    string[] names = { "X", "Y", "Z" };
	    try
	    {
		// Arguments after the two paths fill X, Y and Z in order; InvariantCulture makes "0.5"
		// parse the same in any locale.
		for (int i = 0; i < args.Length - 2; ++i)
		    token.GetProperty(names[i]).Value = double.Parse(args[i + 2], CultureInfo.InvariantCulture);
	    }
	    catch (ArgumentOutOfRangeException e)
	    {
		// Each DoubleProperty setter throws ArgumentOutOfRangeException when a value lies outside
		// its range; the message names the property and its range, and the program exits with code
		// 1.
		Console.Error.WriteLine(e.Message);
		return 1;
	    }

	    Png png = Png.Open(args[0]);
	    RenderArgs srcArgs = new RenderArgs(new Surface(png.Width, png.Height));
	    RenderArgs dstArgs = new RenderArgs(new Surface(png.Width, png.Height));
	    for (int y = 0; y < png.Height; ++y)
	    {
		for (int x = 0; x < png.Width; ++x)
		{
		    Pixel p = png.GetPixel(x, y);
		    // BigGustave gives channels as R, G, B, A, but FromBgra takes them blue first, so they
		    // are passed in reverse colour order.
		    srcArgs.Surface[x, y] = ColorBgra.FromBgra(p.B, p.G, p.R, p.A);
		}
	    }
	    // The selection is set to the whole image, so the effect's GetSelection on the image
	    // bounds covers every pixel.
	    effect.EnvironmentParameters = new EffectEnvironmentParameters(srcArgs.Bounds);
	    effect.Render(token, dstArgs, srcArgs, new Rectangle[] { srcArgs.Bounds }, 0, 1);

	    // true asks for an alpha channel, so the effect's alpha is written out; the false in each
	    // Pixel marks it as colour, not grey.
	    PngBuilder builder = PngBuilder.Create(png.Width, png.Height, true);
	    for (int y = 0; y < png.Height; ++y)
	    {
		for (int x = 0; x < png.Width; ++x)
		{
		    ColorBgra c = dstArgs.Surface[x, y];
		    builder.SetPixel(new Pixel(c.R, c.G, c.B, c.A, false), x, y);
		}
	    }
	    using (FileStream output = File.Create(args[1]))
		builder.Save(output);
	    // X, Y and Z are read back from the token, so strengths left out print as their defaults.
	    Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} > {1}: X {2}, Y {3}, Z {4} -> {5}",
		effect.SubMenuName, effect.Name, token.GetProperty("X").Value, token.GetProperty("Y").Value, token.GetProperty("Z").Value, args[1]));
	    return 0;
	}
    }
}
