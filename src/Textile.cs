using UnityEngine;
using System;

/// <summary>
/// Builds a fabric texture from a '+'-separated recipe: a pattern (texture path or loom string), up
/// to eight '#' colours, one '%' process and one '!' tiling/offset. A single '#' colour becomes a
/// ready one-colour textile with no texture.
/// </summary>
public class Textile {

	// all'erta! The hard-coded indexerize system can handle up to 8 here
	const	int ciMaxTextileColors = 8;
	const	int ciMaxLoomWidth = 512;

	public	int			iPatternBundle;
	public	string		strInstructions = string.Empty;

	public	string		strPattern;
	public	Color[]		ac;
	public	string		strProcess;

 	public	Vector2		v2Tiling = Vector2.one;
	public	Vector2		v2Offset = Vector2.zero;

	public	Texture2D	t2d;
	public	Texture2D	t2dSwatch;

	public	int			iColors;
	bool				bReady;
	bool				bHasTiling;
	bool				bHasOffset;

	enum Weave { None, HorizontalStripe, VerticalStripe, Plaid, Tartan }
	Weave		weave;

	public Textile(Color c)
	{
		AddFirstColor(c, 1);
	}

	/// <summary>
	/// A recipe with one element is a colour or a texture path; with several, the first non-empty
	/// element is always taken as the pattern, so colours and modifiers must come after it.
	/// </summary>
	public Textile(string strInstructions, ActorLayer layer=null)
	{
		if ("128.0.0.64.1.64.64+#41acac+#black+#ffffff+%vstripe+!80" == strInstructions)
		{
			Debug.LogWarning("thats our textile!");
		}

		this.strInstructions = strInstructions;

		if (null != strInstructions && strInstructions != string.Empty)
		{
			string[] astrInstructions = strInstructions.Split('+');

			// just one instruction... could be a color name or an .sbx-relative path to a texture
			if (1 == astrInstructions.Length)
			{
				// Substring(0,1) needs a non-empty string, which the empty check above guarantees
				// for the one-element case.
				if ("#" == strInstructions.Substring(0,1)) // if its a color, create a 1x1 texture to represent it
				{
					AddFirstColor(Surreal.ColorFromString(strInstructions), 1);
				}
				else // its a path to a texture, presumably
				{
					strPattern = strInstructions;

					if (null != layer)
					{
						if ("top" == layer.Name || "bottom" == layer.Name) // this is "no texture" for garments - leaves skin visible
						{
							// Eight slots are allocated, so bReady stays false and IsReady will
							// still try to load the pattern.
							AddFirstColor(new UnityEngine.Color(0.63f,0.63f,0.63f), ciMaxTextileColors);
						}
					}
				}

				// if the layer has its TEXTURE tiling set differently than 1x1 then apply it here
				if (null != layer && layer.Tiling != Vector2.one)
				{
					Vector2 v2 = layer.Tiling;
					bHasTiling = true;

					// In the creation level any layer tiling wider than 5 is replaced by 5x5,
					// including the y component.
					if ("creation" == Application.loadedLevelName.ToLower() && v2.x > 5)
					{
						v2 = new Vector2(5,5);
					}
					v2Tiling = v2;
				}
			}
			else // its one or more modifiers separated by + (also part of the URL standard)
			{
				for (int io=0; io<astrInstructions.Length; io++)
				{
					string str = astrInstructions[io];

					if (str.Length > 0)
					{
						if (null == strPattern)
						{
							strPattern = str;
							continue; // skip the first instruction if it was the first texture path
						}

						// Only the first character selects the kind; elements starting with
						// anything else are silently ignored.
						string c = str.Substring(0,1);

						if ("#" == c) // THERE MAY BE UP TO EIGHT COLORS
						{
							Color color = Surreal.ColorFromString(str);
							// The first colour allocates all eight slots; colours past the eighth
							// are dropped without error.
							if (0 == iColors)
							{
								AddFirstColor(color, ciMaxTextileColors);
							}
							else if (iColors < ac.Length)
							{
								ac[iColors++] = color;
							}
						}
						else if ("%" == c) // LAST ONE SPECIFIED WINS... OTHERS ARE IGNORED
						{
							strProcess = str;
							// An unknown process is reset to null here, so only the four known
							// weaves survive in strProcess.
							IdentifyProcess(ref strProcess);
						}
						else if ("!" == c)
						{
							ExtractTilingAndOffsets(str);
						}
					}
				}
			}
		}
	}

	public int PatternBundle { get { return iPatternBundle ; } }
	/// <summary>
	/// The two predicates are exact complements; the loom-string weaves also count as "not just a
	/// colour".
	/// </summary>
	public bool IsJustAColor   { get { return null == strProcess && null == strPattern; } }
	public bool IsStripe	{ get { return weave == Weave.HorizontalStripe || weave == Weave.VerticalStripe ; } }
	public bool IsntJustAColor { get { return null != strProcess || null != strPattern; } }
	public bool HasTiling  { get { return bHasTiling; } }
	public bool HasOffset  { get { return bHasOffset; } }
	public string Name	   { get { return strInstructions; } }
	public Texture2D Swatch { get { return GetSwatch() ; } }

	/// <summary>
	/// Replaces the colour array, so calling this twice discards earlier colours while iColors
	/// keeps counting.
	/// </summary>
	void AddFirstColor(Color c, int iMaxColors)
	{
		ac = new Color[iMaxColors];

		ac[0] = c;
		iColors++;

		// if the max num of colors is 1, we're already ready
		bReady = (1==iMaxColors);
	}

	/// <summary>
	/// Parses "!tx[,ty[,ox[,oy]]]". One value tiles both axes; offsets apply only with three or
	/// more values, e.g. "!2,3,0.5" gives tiling (2,3), offset (0.5,0). Unparsable values become 0.
	/// </summary>
	void ExtractTilingAndOffsets(string strInstruction)
	{
		float fTilingX = 1;
		float fTilingY = 1;
		float fOffsetX = 0;
		float fOffsetY = 0;

		string[] astr = strInstruction.Substring(1).Split(',');
		int iValues = astr.Length;

		float.TryParse(astr[0], out fTilingX);

		if (1 == iValues)
		{
			fTilingY = fTilingX;
		}
		else
		{
			float.TryParse(astr[1], out fTilingY);

			if (iValues > 2)
			{
				float.TryParse(astr[2], out fOffsetX);

				if (iValues > 3)
				{
					float.TryParse(astr[3], out fOffsetY);
				}

				v2Offset = new Vector2(fOffsetX, fOffsetY);
				bHasOffset = true;
			}
		}

		v2Tiling = new Vector2(fTilingX, fTilingY);
		bHasTiling = true;
	}

	void IdentifyProcess(ref string strProcess)
	{
		switch (strProcess)
		{
			case "%hstripe" : weave = Weave.HorizontalStripe ; break;
			case "%vstripe" : weave = Weave.VerticalStripe ; break;
			case "%plaid"   : weave = Weave.Plaid ; break;
			case "%tartan"  : weave = Weave.Tartan ; break;
			default :
				weave = Weave.None;
				strProcess = null; // unrecognized processes will be assumed to be urls
				break;
		}
	}

	public Textile SetColor(Color c)              { if (null != ac) ac[0] = c ; return this; } // the caller can specify components of a textile's process
	public Color GetColor()				          { Color color = Color.white ; if (null != ac && iColors > 0) color = ac[0] ; return color; } // instructions do not have real colors... if theres no hue, theres a white

	/// <summary>
	/// Builds the texture lazily on first call and caches success; a failed build is retried on
	/// every call.
	/// </summary>
	public bool IsReady()
	{
		if (!bReady)
		{
			if ("%hstripe" == strProcess)
			{
				WeaveAStripe(false);
			}
			else if ("%vstripe" == strProcess)
			{
				WeaveAStripe(true);
			}
			else if ("%plaid" == strProcess || "%tartan" == strProcess )
			{
				WeaveAPlaid();
			}
			else
			{
				string str = strPattern;
				// Anything from the '#' on is treated as a suffix to drop before the pattern path
				// is resolved.
				int i = strPattern.IndexOf('#');
				if (i >= 1)
				{
					str = strPattern.Substring(0,i);
				}
				string strPatherToLoad = Surreal.ExpandResourcePath("patterns", str, ref iPatternBundle);

				t2d = (Texture2D)Surreal.ResourcesLoad(strPatherToLoad);
			}

			bReady = (null==t2d) ? false : true;
		}

		return bReady;
	}

	/// <summary>
	/// Reuses the texture itself when tiling already scales it to the standard dimension, e.g. 256
	/// wide with tiling 2 against 512.
	/// </summary>
	public Texture2D GetSwatch()
	{
		if (null==t2dSwatch && IsReady())
		{
			if (t2d.width*v2Tiling.x == Surreal.StandardTextureDimension &&
			    t2d.height*v2Tiling.y == Surreal.StandardTextureDimension)
			{
				t2dSwatch = t2d;
			}
			else if (IsStripe)
			{
				WeaveAStripedSwatch();
			}
			else
			{
				t2dSwatch = MakeSwatch(v2Tiling, v2Offset);
			}
		}
		return t2dSwatch;
	}

	/// <summary>
	/// Loom string "width.dye.start.len.dye.start.len...": width must be 1 to 511, and every triple
	/// must name an existing colour index and fit inside the width. Threads not covered keep dye 0.
	/// Any bad triple stops parsing and returns false; at least one triple is required.
	/// </summary>
	bool LoadTheLoom(ref int[] aiLoom, ref int iLoomThreadCount)
	{
		string[] astr = strPattern.Split('.');
		int iWhich;
		int iStart;
		int iLength;
		bool bOK = true;
		int io = 0;

		// the root knows the size of the loome width
		if (int.TryParse(astr[0], out iLoomThreadCount) && iLoomThreadCount > 0 && iLoomThreadCount < ciMaxLoomWidth  )
		{
			aiLoom = new int[iLoomThreadCount];

			// for each instruction consisting of a dye index, a start thread, and a length
			for (io=1; bOK && io<astr.Length-2; io+=3)
			{
				bOK = false; // negative response necessary

				if (	int.TryParse(astr[io], out iWhich) && iWhich >= 0 && iWhich < iColors &&
				   		int.TryParse(astr[io+1], out iStart) && iStart >= 0 && iStart < iLoomThreadCount &&
				   		int.TryParse(astr[io+2], out iLength) && iLength > 0 && iStart+iLength <= iLoomThreadCount 	)
				{
					bOK = true;
					while (0 <= --iLength)
					{
						aiLoom[iStart++] = iWhich;
					}
				}
			}
		}

		return bOK && io > 1;
	}

	/// <summary>
	/// Adds fQty of the dye, capped so the pixel's running total tQuantum never exceeds 1, and
	/// reports when the pixel is full. Byte addition wraps silently if the sum passes 255.
	/// </summary>
	bool AddDyeToColor(ref Color32 c32, float tTotal, Color32 c32Dye, float fQty)
	{
		bool bFilled = false;
		float fRemainder = 1-tTotal;

		if (fQty >= fRemainder)
		{
			fQty = fRemainder;
			bFilled = true;
		}

		c32.a += (byte)(c32Dye.a * fQty);
		c32.r += (byte)(c32Dye.r * fQty);
		c32.g += (byte)(c32Dye.g * fQty);
		c32.b += (byte)(c32Dye.b * fQty);

		return bFilled;
	}

	/// <summary>
	/// Resamples the loom onto one row of the standard dimension, blending threads that straddle
	/// pixel boundaries, then repeats the row across the square texture.
	/// </summary>
	void WeaveAStripedSwatch()
	{
		bool bVertical = Textile.Weave.VerticalStripe == weave;
		int iWidth = Surreal.StandardTextureDimension;
		int	iSwatchThreadCount = 0;
		int[] aiLoom = null;

		if (LoadTheLoom(ref aiLoom, ref iSwatchThreadCount))
		{
			Color32[] ac32 = new Color32[iWidth];
			float t = 0; 											// counts the amount of color, 0 to 1.0, used in the loop as portion of iWidth
			// Pixels per thread, e.g. 512 pixels over 128 threads gives 4; tiling 2 halves it to
			// 2.
			float tQuantum = ((float)iWidth) / ((float)iSwatchThreadCount); // the amount of 't' the color should take up if the loom had no tiling

			if (bHasTiling)
			{
				float fTiling = bVertical?v2Tiling.y:v2Tiling.x;
				if (fTiling > 0)
				{
					tQuantum /= fTiling;
				}
			}

			float fOffset = bVertical?v2Offset.y:v2Offset.x;

			if (fOffset < 0)
			{
				fOffset = 1-fOffset;
				if (fOffset < 0)
				{
					fOffset = 0;
				}
			}

			Color32 c32Blended = Color.clear;

			if ("2.0.0.1.1.1.1" == strPattern)
			{
				fOffset = 0;
			}

			// Starts one before the offset thread because the loop pre-increments.
			int iLoomThreadIndex = (int)(fOffset * iSwatchThreadCount) - 1; // as we loop below... begin by indexing the first thread (0)
			int ioResult = 0;
			while (ioResult < iWidth) // a pixel row in the result texture
			{
				// loop across the horizontal injected into the vertical
				if (++iLoomThreadIndex >= iSwatchThreadCount)
				{
					iLoomThreadIndex = 0;
				}
				// Wraps to thread 0 on any out-of-range index or dye so the colour lookup below
				// cannot overrun.
				if (iLoomThreadIndex >= aiLoom.Length)
				{
					iLoomThreadIndex = 0;
				}
				else if (aiLoom[iLoomThreadIndex] >= ac.Length)
				{
					iLoomThreadIndex = 0;
				}

				Color32 c32Dye = ac[aiLoom[iLoomThreadIndex]];

				// nonzero means weve got another color to add
				if (t > 0 && AddDyeToColor(ref c32Blended, t, c32Dye, tQuantum))
				{
					// one of the dye colors was increased so that all of it's accumulated add to 1.0... that's a completed pixel
					if (ioResult < iWidth)
					{
						ac32[ioResult++] =  c32Blended; // dump the completed pixel into the row and advance
					}

					c32Blended = Color.clear;
					// Keeps the fractional part of t for the next pixel.
					t--; // and dump out the whole start so we loop around to the remainder
				}

				t += tQuantum;

				if (t > 1) // the color is still in excess
				{
					// we will consume the color of as many whole pixels as we can
					while (t > 1 && ioResult < iWidth)
					{
						ac32[ioResult++] = c32Dye; // dump the completed pixel into the row and advance
						t--;
					}

					// if there were some partial pixels left over
					// load the remainder into the pending color
					AddDyeToColor(ref c32Blended, 0, c32Dye, t); // dump out the whole start so we loop around to the remainder
				}
			}

			int iArea = iWidth*iWidth;
			Color32[] ac32Rot = new Color32[iArea];
			int ioRotated = 0;
			int ioLook = iWidth;

			// Copies the row to every line; vertical stripes vary along x, horizontal along y.
			while (0 <= --ioLook)
			{
				int ioYCoord = iWidth;
				while (0 <= --ioYCoord)
				{
					ac32Rot[ioRotated++] = ac32[bVertical?ioYCoord:ioLook];
				}
			}

			t2dSwatch = new Texture2D(iWidth, iWidth, TextureFormat.ARGB32, false);
			t2dSwatch.SetPixels32(ac32Rot);
			t2dSwatch.Apply(true);
			Surreal.SaveAtlas(t2dSwatch, "StripedSwatch");
			t2dSwatch.Compress(true);
		}
	}

	/// <summary>
	/// Builds a square texture one pixel per thread, width by width, with stripes along the chosen
	/// axis.
	/// </summary>
	void WeaveAStripe(bool bVertical)
	{
		int iLoomThreadCount = 0;
		int[] aiLoom = null;

		if (LoadTheLoom(ref aiLoom, ref iLoomThreadCount))
		{
			Color32[] ac32 = new Color32[iLoomThreadCount];

			for (int io = 0; io < iLoomThreadCount; io++)
			{
				// Threads with an index at or past iColors stay transparent black.
				if (aiLoom[io] < iColors)
				{
					ac32[io] = ac[aiLoom[io]];
				}
			}

			int iArea = iLoomThreadCount * iLoomThreadCount;
			Color32[] ac32Rot = new Color32[iArea];
			int ioRotated = 0;
			int ioLook = iLoomThreadCount;

			while (0 <= --ioLook)
			{
				int ioYCoord = iLoomThreadCount;
				while (0 <= --ioYCoord)
				{
					ac32Rot[ioRotated++] = ac32[bVertical?ioYCoord:ioLook];
				}
			}

			t2d = new Texture2D(iLoomThreadCount, iLoomThreadCount, TextureFormat.ARGB32, false);
			t2d.SetPixels32(ac32Rot);
			t2d.Apply(true);
			Surreal.SaveAtlas(t2d, "LastStripe");
			t2d.Compress(true);
		}
	}

	/// <summary>
	/// Builds a square texture where each pixel mixes the column thread and row thread colours;
	/// each pixel also gets a random ±15% brightness, so the result differs on every build.
	/// </summary>
	void WeaveAPlaid()
	{
		int iLoomThreadCount = 0;
		int[] aiLoom = null;
		Color color = Color.white;
		bool bTartanColored = "%tartan" == strProcess;

		if (LoadTheLoom(ref aiLoom, ref iLoomThreadCount))
		{
			Color[,] aacColormix = new Color[iColors, iColors];

			// 1. Populate a table of cross-croll thread colors by blending each color with each other color
			for (int iox=0; iox<iColors; iox++)
			{
				// Fills only the upper triangle and mirrors it, giving a symmetric averaged mix
				// table.
				for (int ioy=iox; ioy<iColors; ioy++)
				{
					if (iox == ioy)
					{
						aacColormix[iox,ioy] = ac[iox];
					}
					else
					{
						aacColormix[iox,ioy] = new Color(	(ac[iox].r + ac[ioy].r) / 2.0f,
						                                 	(ac[iox].g + ac[ioy].g) / 2.0f,
						                                 	(ac[iox].b + ac[ioy].b) / 2.0f );

						aacColormix[ioy,iox] = aacColormix[iox,ioy];
					}
				}
			}

			int ioResult = 0;
			int iThreadThrough = 0;
			Color[] ac32Result = new Color[iLoomThreadCount*iLoomThreadCount];

			// 2. layer the cross threads through the each row.
			//	  'houndstooth/crosses' are formed by threads that are the blend of the cross croll
			//    and the current row. 'tartan' are formed by the alternation of blend/current/blend.
			//    'plaids' are just formed by alternating blend and current
			for (int ioy=0; ioy<iLoomThreadCount; ioy++)
			{
				// For tartan the per-pixel depth cycles 0,2,1 along a row and the starting depth
				// shifts per row, giving a diagonal twill of column colour, row colour and mix.
				int iDepth = iThreadThrough;
				if (++iThreadThrough > 2)
				{
					iThreadThrough = 0;
				}

				for (int iox=0; iox<iLoomThreadCount; iox++)
				{
					if (bTartanColored && 1 != iDepth) // tartans are formed by threads that alternate thread current vs thread blend vs cross
					{
						if (0 == iDepth)
							color = ac[aiLoom[iox]];
						else
							color = ac[aiLoom[ioy]];
					}
					else // 'houndstooth/crosses' are formed by threads that are the blend of the cross croll and the current row
					{
						color = aacColormix[aiLoom[iox],aiLoom[ioy]];
					}

					float fVarySpectrum = 1 + UnityEngine.Random.Range(-0.15f,0.15f); // the colors in the string are harmonic - synchronized
					MultiplyPixel(ref color, fVarySpectrum); // so that they can be progressively lighter or darker during weaves

					ac32Result[ioResult] = color;

					if (--iDepth < 0)
					{
						iDepth = 2;
					}
					ioResult++;
				}
			}

			// now push the color values into a texture
			t2d = new Texture2D(iLoomThreadCount, iLoomThreadCount, TextureFormat.RGB24, true);
			t2d.SetPixels(0, 0, iLoomThreadCount, iLoomThreadCount, ac32Result);
			t2d.Apply(true);

			// replace what might have been 128.0.128.128.160.128.128 whites or whatever with clean grey
			ac[0] = new Color(0.7058824f, 0.7058824f, 0.7058824f, 1);
			Surreal.SaveAtlas(t2d, "LastPlaid");
		}
	}

	void MultiplyPixel(ref Color ca, Color cb)
	{
		ca.r *= (cb.r);
		ca.b *= (cb.b);
		ca.g *= (cb.g);
		ca.a *= (cb.a);
	}

	void MultiplyPixel(ref Color ca, float f)
	{
		ca.r *= f;
		ca.b *= f;
		ca.g *= f;
	}

	/// <summary>
	/// Copies pixels from the texture into a standard-size square, wrapping with bit masks; this
	/// requires width and height to be powers of two.
	/// </summary>
	public Texture2D MakeSwatch(Vector2 v2Tiling, Vector2 v2Offset)
	{
		int iDimension = Surreal.StandardTextureDimension;
		int iArea = iDimension*iDimension;
		Color[] ac = new Color[iArea];
		Color[] ac32Source = t2d.GetPixels();
		int iBinaryLog;

		// Integer division, so a 256x128 texture multiplies tiling by 2 while a 128x256 one
		// multiplies by 0.
		v2Tiling *= (float)(t2d.width/t2d.height); // Every texture has an aspect ratio, but we dont want any more, so incorporate it into tiling

 		float xStep = 1;
		float yStep = 1;
		float xOffset = v2Offset.x * (float)t2d.width;	// expresses v2Offset units as a dimension on the texture
 		float yOffset = v2Offset.y * (float)t2d.height;

		int iTextureWidthMask = t2d.width-1; //use BinaryLog property to quickly remove remainders
		iBinaryLog = Surreal.BinaryLog(t2d.width);

		int iTextureHeightMask = t2d.height-1;

		int io = -1;

		int iy = iDimension;
		while (0 <= --iy)
		{
			int ix = iDimension;
			while (0 <= --ix)
			{
				// Row index shifts by log2(width), the row-major index for a power-of-two width.
				int iSourceTextureIndex = (((int)yOffset&iTextureHeightMask) << iBinaryLog) | ((int)xOffset&iTextureWidthMask);

				ac[++io] = ac32Source[iSourceTextureIndex];

				xOffset += xStep;
			}
			yOffset += yStep;
		}

		Texture2D t2dResult = new Texture2D(iDimension, iDimension, TextureFormat.ARGB32, false);
		t2dResult.SetPixels(ac);
		t2dResult.Apply(true);
		Surreal.SaveAtlas(t2dResult, "Swatch");

		return t2dResult;
	}

	/// <summary>
	/// Keeps the alpha texture's shape: wherever it has alpha the pixel is multiplied by the
	/// wrapped pattern, elsewhere it becomes fully clear. Requires power-of-two pattern dimensions.
	/// </summary>
	public Texture2D CutPatternFromAlpha(Texture2D t2dAlpha, Vector2 v2Tiling, Vector2 v2Offset)
	{
		if (null == t2dAlpha || null == t2d)
		{
			return null;
		}

		Color[] ac32Monster = t2dAlpha.GetPixels();

		Color[] ac32Pat = t2d.GetPixels();
		float xOffset = v2Offset.x * (float)t2d.width;	// expresses v2Offset units as a dimension on the texture
 		float yOffset = v2Offset.y * (float)t2d.height;	// expresses v2Offset units as a dimension on the texture
		int iTextureWidthMask = t2d.width-1; 			//use BinaryLog property to quickly remove remainders
		int iTextureHeightMask = t2d.height-1;			//use BinaryLog property to quickly remove remainders
		int iBinaryLog = Surreal.BinaryLog(t2d.width);
		int ioMonster = -1;

   		int y = t2dAlpha.height;
   		while (0 <= --y)
   		{
   			int x = t2dAlpha.width;
   			while (0 <= --x)
   			{
				if ((ac32Monster[++ioMonster].a) > 0)	// wherever the monster/glove/mitt/boot/etc has an alpha value
				{										// replace the color with a tiled/offset version of the garment texture
		        	int iPatColor = (((int)yOffset&iTextureHeightMask) << iBinaryLog) | ((int)xOffset&iTextureWidthMask);
		        	MultiplyPixel(ref ac32Monster[ioMonster], ac32Pat[iPatColor]);
				}
				else									// otherwise cut away the monster/glove/hands/etc
				{
					ac32Monster[ioMonster] = Color.clear;
				}

	 			xOffset += v2Tiling.x;
	 		} // while x

			yOffset += v2Tiling.y;
		} // while y

		Texture2D t2dPattern = new Texture2D(t2dAlpha.width, t2dAlpha.height, TextureFormat.ARGB32, true);
		t2dPattern.SetPixels(0, 0, t2dAlpha.width, t2dAlpha.height, ac32Monster);
		t2dPattern.Apply(true);
		Surreal.SaveAtlas(t2dPattern, "Monster");

		// returning the resulting cut pattern... because if it uses Monster as its alpha channel, its still tiled
		return t2dPattern;
	}
}
