using System;
using System.Collections.Generic;
using System.Drawing;
using PaintDotNet;
using PaintDotNet.PropertySystem;
using PaintDotNet.Effects;

namespace NormalMapPlus
{
    public class NormalMapPlus : PropertyBasedEffect
    {
	public NormalMapPlus() :
            base("NormalMapPlus", null, SubmenuNames.Stylize, EffectFlags.Single)
        {
        }

	/// <summary>
	/// Creates three weights, each from 0 to 1, that become the R, G and B factors of a colour's
	/// height; alpha gets no weight.
	/// </summary>
	protected override PropertyCollection OnCreatePropertyCollection()
        {
	    List<Property> props = new List<Property>();

	    props.Add(new  DoubleProperty("X", 0.3, 0.0, 1.0));
	    props.Add(new  DoubleProperty("Y", 0.5, 0.0, 1.0));
	    props.Add(new  DoubleProperty("Z", 0.11, 0.0, 1.0));

	    return new PropertyCollection(props.ToArray());
	}

	protected override void OnRender(Rectangle[] renderRects, int startIndex, int length)
        {
	    Rectangle selection = EnvironmentParameters.GetSelection(SrcArgs.Bounds);
	    // Value holds a boxed double, so it must be unboxed as double before narrowing to float;
	    // casting it straight to float would throw.
	    float strengthX = (float) (double) Token.GetProperty("X").Value;
	    float strengthY = (float) (double) Token.GetProperty("Y").Value;
	    float strengthZ = (float) (double) Token.GetProperty("Z").Value;
	    // W is 0, so alpha never adds to the height. With the defaults, a pixel's height is 0.3R +
	    // 0.5G + 0.11B in 0..1 units.
	    Float4 strength = new Float4(strengthX,strengthY,strengthZ,0.0f);


	    for (int i = startIndex; i < startIndex + length; ++i)
	    {
                Rectangle rect = renderRects[i];

                for (int y = rect.Top; y < rect.Bottom; ++y)
                {
		    Float4 A,B,C,D,E,F,G,H,I;
		    // On row 0 the row above is replaced by the current row, so A B C repeat D E F. The
		    // first column's left neighbour is likewise the column itself (A=B, D=E, G=H).
		    if (y == 0) {
			A = (Float4)SrcArgs.Surface[rect.Left,y];
			B = A;
			C = (Float4)SrcArgs.Surface[rect.Left + 1,y];
			D = A;
			E = D;
			F = C;
			G = (Float4)SrcArgs.Surface[rect.Left,y+1];
			H = G;
			I = (Float4)SrcArgs.Surface[rect.Left + 1,y+1];
			for (int x = rect.Left; x < rect.Right; ++x)
			{
			    // Each sum takes the left column minus the right column, or the top row minus the
			    // bottom row, with the middle row or column counted twice; a flat colour gives
			    // zero for both.
			    Float4 Dx = A + 2*D + G - C - 2*F - I;
			    Float4 Dy = A + 2*B + C - G - 2*H - I;
			    float nx = Float4.Dot(Dx,strength);
			    float ny = Float4.Dot(Dy,strength);
			    // Z is fixed at 1, so the length is at least 1; steeper slopes tilt the normal
			    // further away from Z.
			    Float4 normal = new Float4(nx,ny,1.0f,0.0f);
			    normal.Normalize();
			    // Maps each component from -1..1 to 0..1 so it fits a byte. For example, a flat
			    // area gives (0,0,1), which becomes (0.5,0.5,1) and is stored as R 127, G 127, B
			    // 255, because the byte cast truncates 127.5.
			    normal = (normal * 0.5f) + 0.5f;
                            normal.W = 1.0f;
			    DstArgs.Surface[x,y] = (ColorBgra)normal;
			    // Stopping here slides no further. On the step before, the new right column was held
			    // at the last one, which so stands in for its own right neighbour.
			    if (x == rect.Right - 1)
				break;
			    A = B;
			    B = C;
			    // The new right column is read two pixels past x and clamped, so at the
			    // rectangle's right edge the last column repeats itself.
			    C = (Float4)SrcArgs.Surface[Math.Min(x + 2, rect.Right - 1), y];
			    D = E;
			    E = F;
			    F = C;
			    G = H;
			    H = I;
			    I = (Float4)SrcArgs.Surface[Math.Min(x + 2, rect.Right - 1), y+1];
			}
		    }
		    else if (y == SrcArgs.Bounds.Bottom - 1) {
			A = (Float4)SrcArgs.Surface[rect.Left,y-1];
			B = A;
			C = (Float4)SrcArgs.Surface[rect.Left + 1,y-1];
			D = (Float4)SrcArgs.Surface[rect.Left,y];
			E = D;
			F = (Float4)SrcArgs.Surface[rect.Left + 1,y];
			G = D;
			H = G;
			I = F;
			for (int x = rect.Left; x < rect.Right; ++x)
			{
			    Float4 Dx = A + 2*D + G - C - 2*F - I;
			    Float4 Dy = A + 2*B + C - G - 2*H - I;
			    float nx = Float4.Dot(Dx,strength);
			    float ny = Float4.Dot(Dy,strength);
			    Float4 normal = new Float4(nx,ny,1.0f,0.0f);
			    normal.Normalize();
			    normal = (normal * 0.5f) + 0.5f;
                            normal.W = 1.0f;
			    DstArgs.Surface[x,y] = (ColorBgra)normal;
			    if (x == rect.Right - 1)
				break;
			    A = B;
			    B = C;
			    C = (Float4)SrcArgs.Surface[Math.Min(x + 2, rect.Right - 1), y-1];
			    D = E;
			    E = F;
			    F = (Float4)SrcArgs.Surface[Math.Min(x + 2, rect.Right - 1), y];
			    G = H;
			    H = I;
			    I = F;
			}
		    }
		    else {
			// Interior rows read all three rows directly.
			A = (Float4)SrcArgs.Surface[rect.Left,y-1];
			B = A;
			C = (Float4)SrcArgs.Surface[rect.Left + 1,y-1];
			D = (Float4)SrcArgs.Surface[rect.Left,y];
			E = D;
			F = (Float4)SrcArgs.Surface[rect.Left + 1,y];
			G = (Float4)SrcArgs.Surface[rect.Left,y+1];
			H = G;
			I = (Float4)SrcArgs.Surface[rect.Left + 1,y+1];
			for (int x = rect.Left; x < rect.Right; ++x)
			{
			    Float4 Dx = A + 2*D + G - C - 2*F - I;
			    Float4 Dy = A + 2*B + C - G - 2*H - I;
			    float nx = Float4.Dot(Dx,strength);
			    float ny = Float4.Dot(Dy,strength);
			    Float4 normal = new Float4(nx,ny,1.0f,0.0f);
			    normal.Normalize();
			    normal = (normal * 0.5f) + 0.5f;
                            normal.W = 1.0f;
			    DstArgs.Surface[x,y] = (ColorBgra)normal;
			    if (x == rect.Right - 1)
				break;
			    A = B;
			    B = C;
			    C = (Float4)SrcArgs.Surface[Math.Min(x + 2, rect.Right - 1), y-1];
			    D = E;
			    E = F;
			    F = (Float4)SrcArgs.Surface[Math.Min(x + 2, rect.Right - 1), y];
			    G = H;
			    H = I;
			    I = (Float4)SrcArgs.Surface[Math.Min(x + 2, rect.Right - 1), y+1];
			}
		    }
		}
	    }
	}
    }

    /// <summary>
    /// Four-float colour or vector whose X, Y, Z and W alias R, G, B and A. Its operators act on
    /// every component and return modified copies of by-value arguments.
    /// </summary>
    public struct Float4 
    { 
	public float A, R, G, B; 

	public float X { get { return this.R; } set { this.R = value; } }
	public float Y { get { return this.G; } set { this.G = value; } }
	public float Z { get { return this.B; } set { this.B = value; } }
	public float W { get { return this.A; } set { this.A = value; } }
	/// <summary>
	/// Scales 0..1 channels to bytes by truncation; inputs must stay within 0..1, as OnRender
	/// ensures with its 0.5 scale and offset.
	/// </summary>
	public static explicit operator ColorBgra (Float4 c)
	{
	    return ColorBgra.FromBgra((byte)(255 * c.B),(byte)(255 * c.G),(byte)(255 * c.R),(byte)(255 * c.A));
	}
	public static explicit operator Float4 (ColorBgra c)
	{
	    return FromBgra(c.B / 255.0f, c.G / 255.0f, c.R / 255.0f, c.A / 255.0f);
	}
	/// <summary>
	/// Adds the scalar to all four channels, alpha included, which is why OnRender resets W after
	/// the offset.
	/// </summary>
	public static Float4 operator + (Float4 c, float s)
	{
	    c.A = c.A + s;
	    c.B = c.B + s;
	    c.G = c.G + s;
	    c.R = c.R + s;
	    return c;
	}
	public static Float4 operator * (Float4 c, float s)
	{
	    c.A = c.A * s;
	    c.R = c.R * s;
	    c.G = c.G * s;
	    c.B = c.B * s;
	    return c;
	}
	public static Float4 operator * (float s, Float4 c)
	{
	    c.A = c.A * s;
	    c.R = c.R * s;
	    c.G = c.G * s;
	    c.B = c.B * s;
	    return c;
	}
	public static Float4 operator + (Float4 c0, Float4 c1)
	{
	    c0.A = c0.A + c1.A;
	    c0.R = c0.R + c1.R;
	    c0.G = c0.G + c1.G;
	    c0.B = c0.B + c1.B;
	    return c0;
	}
	/// <summary>
	/// Sums the products of all four channels, so a zero W in either operand drops alpha out.
	/// </summary>
	public static float Dot (Float4 c0, Float4 c1)
	{
	    return
		c0.A * c1.A +
		c0.B * c1.B +
		c0.G * c1.G +
		c0.R * c1.R;
	}
	public static Float4 operator - (Float4 c0, Float4 c1)
	{
	    c0.A = c0.A - c1.A;
	    c0.R = c0.R - c1.R;
	    c0.G = c0.G - c1.G;
	    c0.B = c0.B - c1.B;
	    return c0;
	}
	public void Normalize()
	{
            // The length covers all four channels, so W counts too.
            float invlen = 1.0f / (float)Math.Sqrt(this.A * this.A + this.R * this.R + this.G * this.G + this.B * this.B);
	    this = this * invlen;
	}

	/// <summary>
	/// Arguments run in X, Y, Z, W order, that is R, G, B, A, whereas FromBgra takes blue first.
	/// </summary>
	public Float4(float x, float y, float z, float w)
        {
            this.R = x;
            this.G = y;
            this.B = z;
            this.A = w;
        }
	public static Float4 FromBgra(float b, float g, float r, float a)
	{    
	    return new Float4() { A = a, B = b, G = g, R = r };
	}	    
    }
}
