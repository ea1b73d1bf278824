// Stands in for the host's effect plug-in API, which no registry serves: only the members that
// the effect, the example and the tests call, so that the effect runs outside the host.
using System;
using System.Collections.Generic;
using System.Drawing;
using PaintDotNet.PropertySystem;

namespace PaintDotNet
{
    public struct ColorBgra
    {
	public byte B, G, R, A;

	public static ColorBgra FromBgra(byte b, byte g, byte r, byte a)
	{
	    return new ColorBgra() { B = b, G = g, R = r, A = a };
	}
    }

    public class Surface
    {
	private readonly ColorBgra[,] pixels;

	public Surface(int width, int height)
	{
	    this.pixels = new ColorBgra[width, height];
	}

	public int Width { get { return this.pixels.GetLength(0); } }
	public int Height { get { return this.pixels.GetLength(1); } }
	public ColorBgra this[int x, int y]
	{
	    get { return this.pixels[x, y]; }
	    set { this.pixels[x, y] = value; }
	}
    }

    public class RenderArgs
    {
	public RenderArgs(Surface surface)
	{
	    this.Surface = surface;
	}

	public Surface Surface { get; }
	public Rectangle Bounds { get { return new Rectangle(0, 0, this.Surface.Width, this.Surface.Height); } }
    }
}

namespace PaintDotNet.PropertySystem
{
    public abstract class Property
    {
	protected Property(string name)
	{
	    this.Name = name;
	}

	public string Name { get; }
	public abstract object Value { get; set; }
    }

    public class DoubleProperty : Property
    {
	private readonly double minValue, maxValue;
	private double value;

	public DoubleProperty(string name, double defaultValue, double minValue, double maxValue) :
	    base(name)
	{
	    this.minValue = minValue;
	    this.maxValue = maxValue;
	    this.Value = defaultValue;
	}

	public override object Value
	{
	    get { return this.value; }
	    set
	    {
		double v = (double)value;
		if (!(v >= this.minValue && v <= this.maxValue))
		    throw new ArgumentOutOfRangeException(this.Name, $"{this.Name} must lie within [{this.minValue}, {this.maxValue}], not {v}.");
		this.value = v;
	    }
	}
    }

    public class PropertyCollection
    {
	private readonly Dictionary<string, Property> properties = new Dictionary<string, Property>();

	public PropertyCollection(Property[] properties)
	{
	    foreach (Property property in properties)
		this.properties.Add(property.Name, property);
	}

	public Property this[string name] { get { return this.properties[name]; } }
    }
}

namespace PaintDotNet.Effects
{
    // Single: the effect is rendered in one call over the whole selection.
    public enum EffectFlags
    {
	Single
    }

    public static class SubmenuNames
    {
	public const string Stylize = "Stylize";
    }

    public class EffectEnvironmentParameters
    {
	private readonly Rectangle selection;

	public EffectEnvironmentParameters(Rectangle selection)
	{
	    this.selection = selection;
	}

	/// <summary>
	/// The selection is held as one rectangle, so this gives its intersection with bounds as a
	/// Rectangle, unlike Paint.NET, whose GetSelection returns a PdnRegion that can be any shape.
	/// </summary>
	public Rectangle GetSelection(Rectangle bounds)
	{
	    return Rectangle.Intersect(this.selection, bounds);
	}
    }

    public class PropertyBasedEffectConfigToken
    {
	private readonly PropertyCollection properties;

	public PropertyBasedEffectConfigToken(PropertyCollection properties)
	{
	    this.properties = properties;
	}

	public Property GetProperty(string name)
	{
	    return this.properties[name];
	}
    }

    public abstract class PropertyBasedEffect
    {
	// The effect passes no icon, so the icon is taken as an object and dropped.
	protected PropertyBasedEffect(string name, object icon, string subMenuName, EffectFlags flags)
	{
	    // The flags are dropped as well, so nothing in this stub acts on EffectFlags, unlike
	    // Paint.NET, whose host reads an effect's flags when it renders.
	    this.Name = name;
	    this.SubMenuName = subMenuName;
	}

	public string Name { get; }
	public string SubMenuName { get; }
	public EffectEnvironmentParameters EnvironmentParameters { get; set; }
	protected RenderArgs SrcArgs { get; private set; }
	protected RenderArgs DstArgs { get; private set; }
	protected PropertyBasedEffectConfigToken Token { get; private set; }

	public PropertyBasedEffectConfigToken CreateDefaultToken()
	{
	    return new PropertyBasedEffectConfigToken(OnCreatePropertyCollection());
	}

	public void Render(PropertyBasedEffectConfigToken token, RenderArgs dstArgs, RenderArgs srcArgs, Rectangle[] rects, int startIndex, int length)
	{
	    this.Token = token;
	    this.DstArgs = dstArgs;
	    this.SrcArgs = srcArgs;
	    OnRender(rects, startIndex, length);
	}

	protected abstract PropertyCollection OnCreatePropertyCollection();
	protected abstract void OnRender(Rectangle[] renderRects, int startIndex, int length);
    }
}
