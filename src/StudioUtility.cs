using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Static helpers for a sprite baking setup. They place and aim the camera and light around the
/// target model for each view, turn the model to a facing angle, and recover colour and alpha from
/// renders on black and white backgrounds. They also compute trim bounds, place a ground tile under
/// the model, and write PNG and coordinate files.
/// </summary>
public class StudioUtility {
	#region Camera
	public static void ApplyTopView(SpriteBakingStudio studio)
	{
        try
        {
            // Distance is twice the length of the model's size vector. For a size of (1,2,1) the
            // magnitude is about 2.449, so the distance is about 4.90. Every view method uses the
            // same formula.
            float camDist = studio.targetModel.GetSize().magnitude * 2.0f;
            // Unit direction that rises above the center and leans toward -Z by topViewAngle
            // degrees. At 30° it is (0, 0.5, -0.866); at 90° it points straight up.
            Vector3 topView = new Vector3(0, Mathf.Sin(studio.topViewAngle * Mathf.Deg2Rad), -Mathf.Cos(studio.topViewAngle * Mathf.Deg2Rad));
            studio.targetCamera.transform.position = studio.targetModel.RealCenter + topView.normalized * camDist;
            // The light takes the camera's exact position, so it shines on the side the camera
            // sees.
            studio.targetLight.transform.position = studio.targetModel.RealCenter + topView.normalized * camDist;
            // Must run after both positions are set, because the aiming direction is taken from
            // the camera's current position.
            RotateCamera(studio);
        }
        catch (NullReferenceException e) { throw e; } catch (UnassignedReferenceException e) { throw e; }
    }

	//Animation Select
	public static void ApplyTopView_Up(SpriteBakingStudio studio)
	{
		// These direction helpers never move the camera; they only turn the model about the
		// vertical axis through its center, in 45° steps. Positive angles about Vector3.up turn
		// clockwise when seen from above in Unity.
		RotateAnimator(studio, 0.0f);
	}
	
	public static void ApplyTopView_UpRight(SpriteBakingStudio studio)
	{
		RotateAnimator(studio, 45.0f);
	}
	
	public static void ApplyTopView_Right(SpriteBakingStudio studio)
	{
		RotateAnimator(studio, 90.0f);
	}
	
	public static void ApplyTopView_DownRight(SpriteBakingStudio studio)
	{
		RotateAnimator(studio, 135.0f);
	}
	
	public static void ApplyTopView_Down(SpriteBakingStudio studio)
	{
		RotateAnimator(studio, 180.0f);
	}
	
	public static void ApplyTopView_DownLeft(SpriteBakingStudio studio)
	{
		RotateAnimator(studio, 225.0f);
	}
	
	public static void ApplyTopView_Left(SpriteBakingStudio studio)
	{
		RotateAnimator(studio, 270.0f);
	}
	
	public static void ApplyTopView_UpLeft(SpriteBakingStudio studio)
	{
		RotateAnimator(studio, 315.0f);
	}

	public static void ApplyBottomView(SpriteBakingStudio studio)
	{
		try
		{
			float camDist = studio.targetModel.GetSize().magnitude * 2.0f;
			
			// Places the camera straight below the model's center, at the same distance as the
			// other views.
			studio.targetCamera.transform.position = studio.targetModel.RealCenter - Vector3.up * camDist;
			studio.targetLight.transform.position = studio.targetModel.RealCenter - Vector3.up * camDist;
			RotateCamera(studio);
		}
		catch (NullReferenceException e) { throw e; } catch (UnassignedReferenceException e) { throw e; }
	}

	public static void ApplyBottomView_Up(SpriteBakingStudio studio)
	{
		// The only bottom-view facing turns the model half a turn.
		RotateAnimator(studio, 180.0f);
	}

	public static void ApplyFrontView(SpriteBakingStudio studio)
	{
		try
		{
			float camDist = studio.targetModel.GetSize().magnitude * 2.0f;
			
			// The camera sits along the model's own forward direction, so it looks back at the
			// model's front.
			studio.targetCamera.transform.position = studio.targetModel.RealCenter + studio.targetModel.RealForward * camDist;
			studio.targetLight.transform.position = studio.targetModel.RealCenter + studio.targetModel.RealForward * camDist;
			RotateCamera(studio);
		}
		catch (NullReferenceException e) { throw e; } catch (UnassignedReferenceException e) { throw e; }
	}

    public static void ApplyRearView(SpriteBakingStudio studio)
	{
		try
		{
			float camDist = studio.targetModel.GetSize().magnitude * 2.0f;
			
			// Opposite side from the front view: the camera sits behind the model.
			studio.targetCamera.transform.position = studio.targetModel.RealCenter - studio.targetModel.RealForward * camDist;
			studio.targetLight.transform.position = studio.targetModel.RealCenter - studio.targetModel.RealForward * camDist;
			RotateCamera(studio);
		}
		catch (NullReferenceException e) { throw e; } catch (UnassignedReferenceException e) { throw e; }
	}

	public static void ApplyLeftView(SpriteBakingStudio studio)
	{
		try
		{
			float camDist = studio.targetModel.GetSize().magnitude * 2.0f;
			
			// Negating RealRight puts the camera on the model's left side; the right view adds it
			// instead.
			studio.targetCamera.transform.position = studio.targetModel.RealCenter - studio.targetModel.RealRight * camDist;
			studio.targetLight.transform.position = studio.targetModel.RealCenter - studio.targetModel.RealRight * camDist;
			RotateCamera(studio);
		}
		catch (NullReferenceException e) { throw e; } catch (UnassignedReferenceException e) { throw e; }
	}

	public static void ApplyRightView(SpriteBakingStudio studio)
	{
		try
		{
			float camDist = studio.targetModel.GetSize().magnitude * 2.0f;
			
			studio.targetCamera.transform.position = studio.targetModel.RealCenter + studio.targetModel.RealRight * camDist;
			studio.targetLight.transform.position = studio.targetModel.RealCenter + studio.targetModel.RealRight * camDist;
			RotateCamera(studio);
		}
		catch (NullReferenceException e) { throw e; } catch (UnassignedReferenceException e) { throw e; }
	}
	
	public static void ApplyQuarterView(SpriteBakingStudio studio)
	{
		try
		{
			float camDist = studio.targetModel.GetSize().magnitude * 2.0f;
			
			// Starts at the view distance along world +X. It is then swung about the world Z axis
			// through the center, which raises it while keeping the distance.
			Vector3 shift = Vector3.right * camDist;
			studio.targetCamera.transform.position = studio.targetModel.RealCenter + shift;
			studio.targetLight.transform.position = studio.targetModel.RealCenter + shift;
			
			// Elevation comes from the grid ratio as asin(y/x). A 2:1 ratio gives 30°, and 1:1
			// gives 90°. y/x must lie in [-1,1] for Asin to return a number.
			float rotateAngle = Mathf.Asin(studio.gridRatio.y / studio.gridRatio.x) * Mathf.Rad2Deg;
			// A positive angle about Vector3.forward carries +X toward +Y. At 30° the camera ends
			// at (d·cos30, d·sin30, 0) relative to the center.
			studio.targetCamera.transform.RotateAround(studio.targetModel.RealCenter, Vector3.forward, rotateAngle);
			studio.targetLight.transform.RotateAround(studio.targetModel.RealCenter, Vector3.forward, rotateAngle);
			
			// Aims from the raised position, so the camera looks down at the chosen elevation.
			RotateCamera(studio);
		}
		catch (NullReferenceException e) { throw e; } catch (UnassignedReferenceException e) { throw e; }
	}

	//Animation Select
	public static void ApplyQuarterView_45(SpriteBakingStudio studio)
	{
		// Quarter-view facings use negated angles, so the model turns the opposite way from the
		// top-view helpers. One set covers odd multiples of 45°, the other multiples of 30° from 0
		// to 330°.
		RotateAnimator(studio, -45.0f);
	}
	
	public static void ApplyQuarterView_135(SpriteBakingStudio studio)
	{
		RotateAnimator(studio, -135.0f);
	}
	
	public static void ApplyQuarterView_225(SpriteBakingStudio studio)
	{
		RotateAnimator(studio, -225.0f);
	}
	
	public static void ApplyQuarterView_315(SpriteBakingStudio studio)
	{
		RotateAnimator(studio, -315.0f);
	}
	
	public static void ApplyQuarterView_30(SpriteBakingStudio studio)
	{
		RotateAnimator(studio, -30.0f);
	}
	
	public static void ApplyQuarterView_90(SpriteBakingStudio studio)
	{
		RotateAnimator(studio, -90.0f);
	}
	
	public static void ApplyQuarterView_150(SpriteBakingStudio studio)
	{
		RotateAnimator(studio, -150.0f);
	}
	
	public static void ApplyQuarterView_210(SpriteBakingStudio studio)
	{
		RotateAnimator(studio, -210.0f);
	}
	
	public static void ApplyQuarterView_270(SpriteBakingStudio studio)
	{
		RotateAnimator(studio, -270.0f);
	}
	
	public static void ApplyQuarterView_330(SpriteBakingStudio studio)
	{
		RotateAnimator(studio, -330.0f);
	}
	
	public static void ApplyQuarterView_0(SpriteBakingStudio studio)
	{
		RotateAnimator(studio, 0.0f);
	}
	
	public static void ApplyQuarterView_60(SpriteBakingStudio studio)
	{
		RotateAnimator(studio, -60.0f);
	}

	public static void ApplyQuarterView_120(SpriteBakingStudio studio)
	{
		RotateAnimator(studio, -120.0f);
	}

	public static void ApplyQuarterView_180(SpriteBakingStudio studio)
	{
		RotateAnimator(studio, -180.0f);
	}

	public static void ApplyQuarterView_240(SpriteBakingStudio studio)
	{
		RotateAnimator(studio, -240.0f);
	}

	public static void ApplyQuarterView_300(SpriteBakingStudio studio)
	{
		RotateAnimator(studio, -300.0f);
	}

	private static void RotateCamera(SpriteBakingStudio studio)
	{
		// Does nothing when the model isn't ready: camera and light keep their new position but
		// their previous rotation.
		if (studio.targetModel.IsReady() == false)	return;

		try 
		{	
			Vector3 dir = studio.targetModel.RealCenter - studio.targetCamera.transform.position;
			// Camera and light get the same rotation, both facing the model's center.
			studio.targetCamera.transform.rotation = Quaternion.LookRotation(dir.normalized);
			studio.targetLight.transform.rotation = Quaternion.LookRotation(dir.normalized);
			
			if(studio.adjustCameraSize == true) 
			{
				// Only the two extreme corners are projected. The measured size is therefore the
				// screen extent of that diagonal, not of all eight box corners.
				Vector3 minPosScreenPoint = studio.targetCamera.WorldToScreenPoint(studio.targetModel.GetMinPos());
				Vector3 maxPosScreenPoint = studio.targetCamera.WorldToScreenPoint(studio.targetModel.GetMaxPos());
				
				// Min/Max is needed because, depending on view direction, the max corner can
				// project left of or below the min corner.
				float maxX = Mathf.Max(maxPosScreenPoint.x, minPosScreenPoint.x);
				float minX = Mathf.Min(maxPosScreenPoint.x, minPosScreenPoint.x);
				float maxY = Mathf.Max(maxPosScreenPoint.y, minPosScreenPoint.y);
				float minY = Mathf.Min(maxPosScreenPoint.y, minPosScreenPoint.y);
				float width = maxX - minX;
				float height = maxY - minY;
				
				// Width and height are in pixels, matching camera.pixelWidth and pixelHeight used
				// inside AdjustCamera.
				AdjustCamera(studio.targetCamera, studio.adjustTightness, width, height);
			}
		}
		catch (NullReferenceException e) { throw e; } catch (UnassignedReferenceException e) { throw e; }
	}

	private static void AdjustCamera(Camera camera, float tightness, float modelScreenWidth, float modelScreenHeight)
	{
		try 
		{
			// tightness is the fraction of the screen the model should fill. Values below 0.1 turn
			// adjustment off.
			if(tightness < 0.1f) return;
			
			float tightnessScreenWidth = camera.pixelWidth * tightness;
			float tightnessScreenHeight = camera.pixelHeight * tightness;
			
			// Grows the view when either side overflows, using the larger ratio. Example: an
			// 800-pixel-wide screen at tightness 0.5 gives a 400-pixel target. A model 600 wide
			// gives ratio 1.5, so orthographicSize or fieldOfView is multiplied by 1.5.
			if(modelScreenWidth > tightnessScreenWidth || modelScreenHeight > tightnessScreenHeight) 
			{
				float ratioWidth = modelScreenWidth / tightnessScreenWidth;
				float ratioHeight = modelScreenHeight / tightnessScreenHeight;
				float ratio = Mathf.Max(ratioWidth, ratioHeight);
				
				if(camera.orthographic == true) 
				{
					camera.orthographicSize *= ratio;
				}
				else 
				{
					camera.fieldOfView *= ratio;
				}
			}
			else if(modelScreenWidth < tightnessScreenWidth && modelScreenHeight < tightnessScreenHeight) 
			{
				float ratioWidth = tightnessScreenWidth / modelScreenWidth;
				float ratioHeight = tightnessScreenHeight / modelScreenHeight;
				float ratio = Mathf.Min(ratioWidth, ratioHeight);
				
				if(camera.orthographic == true) 
				{
					camera.orthographicSize /= ratio;
				}
				else 
				{
					camera.fieldOfView /= ratio;
				}
			}
		}
		catch (NullReferenceException e) { throw e; } catch (UnassignedReferenceException e) { throw e; }
	}
	#endregion
	
	#region Rotate Model
	/// <summary>
	/// Sets an absolute facing. It resets the local rotation, measures how far RealForward is from
	/// OriForward, then turns the model about the vertical axis through RealCenter by that
	/// correction plus the requested angle.
	/// </summary>
	private static void RotateAnimator(SpriteBakingStudio studio, float angle)
	{
        try 
		{
            // The reset keeps calls from stacking, so each one yields the same facing no matter
            // what was applied before.
            studio.targetModel.transform.localRotation = Quaternion.identity;

            // Vector3.Angle is unsigned (0–180°). The PositiveX check supplies the sign for that
            // forward type.
            float rotateAngle = Vector3.Angle (studio.targetModel.RealForward, studio.targetModel.OriForward);
            if (studio.targetModel.forwordType == StudioModel.ForwardType.PositiveX) {
                rotateAngle *= -1f;
            }
            studio.targetModel.transform.RotateAround (studio.targetModel.RealCenter, Vector3.up, (rotateAngle + angle));
		}
		catch (NullReferenceException e) { throw e; } catch (UnassignedReferenceException e) { throw e; }
	}
	#endregion

	#region Extract
	/// <summary>
	/// Recovers colour and alpha from two renders of the same frame. A pixel of colour C and alpha
	/// a appears as aC on black and aC + (1 - a) on white. The white-minus-black difference is
	/// therefore 1 - a, and dividing the black reading by a removes the premultiplication. Both
	/// inputs must cover width × height.
	/// </summary>
	public static Texture2D ExtractTexture(Texture2D texOnBlack, Texture2D texOnWhite, int width, int height)
	{
		Texture2D extractTexture = new Texture2D(width, height, TextureFormat.ARGB32, false);
		
		for(int y = 0; y < extractTexture.height; y++)
		{
			for(int x = 0; x < extractTexture.width; x++)
			{
				Color c_black = texOnBlack.GetPixel(x, y);
				Color c_white = texOnWhite.GetPixel(x, y);
				
				float dr = c_white.r - c_black.r;
				float dg = c_white.g - c_black.g;
				float db = c_white.b - c_black.b;
				// The smallest of the r, g, b and grayscale differences is used. Example: black
				// (0.25,0,0) and white (0.75,0.5,0.5) differ by 0.5 in every channel, giving alpha
				// 0.5 and colour (0.5,0,0).
				float da = c_white.grayscale - c_black.grayscale;
				float d = Mathf.Min(dr, dg);
				d = Mathf.Min(d, db);
				d = Mathf.Min(d, da);
				
				float alpha = 1.0f - d;
				Color extractColor = Color.clear;
				// Fully transparent pixels stay Color.clear rather than being divided by zero. The
				// division also scales the alpha channel, which the next line overwrites.
				if(alpha != 0) extractColor = c_black / alpha;
				extractColor.a = alpha;
				
				extractTexture.SetPixel(x, y, extractColor);
			}
		}
		
		return extractTexture;
	}
	#endregion
	
	#region Trim
	/// <summary>
	/// Merges one frame's content bounds into the running trim box held by the ref arguments. The
	/// refs accumulate across calls, so their starting values must be ones Min and Max can replace.
	/// When symmetricByPivot is set, the shorter side is first extended so the pivot sits in the
	/// middle. X is always balanced; Y only for the top view.
	/// </summary>
	public static void CalcTrimXY(SpriteBakingStudio studio, bool symmetricByPivot, int pivotX, int pivotY, int maxWidth, int maxHeight, int sttX, int endX, int sttY, int endY, ref int trimSttX, ref int trimEndX, ref int trimSttY, ref int trimEndY) 
	{
		if(symmetricByPivot == true) 
		{
			int diffStt = pivotX - sttX;
			int diffEnd = endX - pivotX;
			
			// Example: pivotX 50, sttX 30, endX 60 gives diffStt 20 > diffEnd 10, so endX becomes
			// 70. Clamping to maxWidth - 1 can leave the result lopsided again.
			if(diffStt > diffEnd) 
			{
				endX = pivotX + diffStt;
				
				if(endX >= maxWidth) 
				{
					endX = maxWidth - 1;
				}
			}
			else if(diffEnd > diffStt) 
			{
				sttX = pivotX - diffEnd;
				
				if(sttX < 0) 
				{
					sttX = 0;
				}
			}
			
			if(studio.viewType == SpriteBakingStudio.ViewType.Top) // only top view
			{
				diffStt = pivotY - sttY;
				diffEnd = endY - pivotY;
				
				if(diffStt > diffEnd) 
				{
					endY = pivotY + diffStt;
					
					if(endY >= maxHeight) 
					{
						endY = maxHeight - 1;
					}
				}
				else if(diffEnd > diffStt) 
				{
					sttY = pivotY - diffEnd;
					
					if(sttY < 0) 
					{
						sttY = 0;
					}
				}
			}
		}
		
		trimSttX = Mathf.Min(trimSttX, sttX);
		trimEndX = Mathf.Max(trimEndX, endX);
		trimSttY = Mathf.Min(trimSttY, sttY);
		trimEndY = Mathf.Max(trimEndY, endY);
	}
	
	public static Texture2D Trim(Texture2D tex, int trimSttX, int trimEndX, int trimSttY, int trimEndY)
	{
		try 
		{
			// Bounds are inclusive, hence +1: sttX 10 and endX 19 give a width of 10.
			int trimWidth = trimEndX - trimSttX + 1;
			int trimHeight = trimEndY - trimSttY + 1;
			Texture2D trimedTex = new Texture2D(trimWidth, trimHeight, TextureFormat.RGBA32, false);
			for(int y = 0; y < trimedTex.height; y++)
			{
				for(int x = 0; x < trimedTex.width; x++)
				{
					Color targetColor = tex.GetPixel(trimSttX + x, trimSttY + y);
					trimedTex.SetPixel(x, y, targetColor);
				}
			}
			return trimedTex;
			
		}
		catch (NullReferenceException e) { throw e; } catch (UnassignedReferenceException e) { throw e; } catch (UnityException e) { throw e; }
	}
	#endregion
	
	#region Calc Texture Bounds
	/// <summary>
	/// Finds the box of pixels with non-zero alpha, then widens it to include the pivot. The scans
	/// run in order: the leftmost column, the lowest row, the rightmost column, then the highest
	/// row. Each later scan starts from bounds already found, since no visible pixel lies outside
	/// them. Texture y = 0 is the bottom row.
	/// </summary>
	public static void CalcTextureBound(Texture2D tex, int pivotX, int pivotY, out int minX, out int maxX, out int minY, out int maxY)
	{
		try 
		{
			minX = int.MaxValue;	
			maxX = int.MinValue;	
			minY = int.MaxValue;
			maxY = int.MinValue;
			
            bool found = false;
            // The inner break only leaves one column; the found flag in the loop condition stops
            // the outer scan.
            for (int x = 0; x < tex.width && found == false; x++) 
            {
                for (int y = 0; y < tex.height; y++) 
                {
                    float alpha = tex.GetPixel(x, y).a;
                    
                    if (alpha != 0f) 
                    {
                        minX = x;
                        found = true;
                        break;
                    }
                }
            }

            found = false;
            for (int y = 0; y < tex.height && found == false; y++) 
            {
                for (int x = minX; x < tex.width; x++) 
                {
                    float alpha = tex.GetPixel(x, y).a;
                    
                    if (alpha != 0f) 
                    {
                        minY = y;
                        found = true;
                        break;
                    }
                }
            }

            found = false;
            for (int x = tex.width - 1; x >= minX && found == false; x--) 
            {
                for (int y = minY; y < tex.height; y++) 
                {
                    float alpha = tex.GetPixel(x, y).a;

                    if (alpha != 0f) 
                    {
                        maxX = x;
                        found = true;
                        break;
                    }
                }
            }

            found = false;
            for (int y = tex.height - 1; y >= minY && found == false; y--) 
            {
                for (int x = minX; x <= maxX; x++) 
                {
                    float alpha = tex.GetPixel(x, y).a;

                    if (alpha != 0f) 
                    {
                        maxY = y;
                        found = true;
                        break;
                    }
                }
            }

			// The pivot always ends up inside the result. On a fully transparent texture every
			// scan finds nothing and the sentinels remain, so the box collapses to the single
			// pivot pixel.
			if(pivotX < minX) 	minX = pivotX;
			if(pivotX > maxX) 	maxX = pivotX;
			if(pivotY < minY) 	minY = pivotY;
			if(pivotY > maxY) 	maxY = pivotY;
		}
		catch(NullReferenceException e) { throw e; } catch (UnassignedReferenceException e) { throw e; }
	}
	#endregion
	
	#region Tile
	/// <summary>
	/// Shows the ground tile matching the grid type under the model. It needs a ready model and
	/// both scene objects named "DiaTile" and "HexTile"; otherwise it returns without moving
	/// anything. Outside Quarter view, or when the model has no tile, both tiles are moved to a
	/// fixed position. For a grid type in neither branch, neither tile is moved.
	/// </summary>
	public static void SetTile(SpriteBakingStudio studio)
	{
		try 
		{
			if(studio.targetModel == null || studio.targetModel.IsReady() == false)
				return;
			
			GameObject diaTile = GameObject.Find("DiaTile");
			GameObject hexTile = GameObject.Find("HexTile");

			if (diaTile == null || hexTile == null)
				return;

			if(studio.targetModel.IsTileAvailable() == false || studio.viewType != SpriteBakingStudio.ViewType.Quarter) 
			{
				diaTile.transform.position = new Vector3(10000f, 10000f, 10000f);
				hexTile.transform.position = new Vector3(10000f, 10000f, 10000f);
				return;
			}

			if(studio.gridType == SpriteBakingStudio.GridType.Diamond) 
			{
				SetTile(studio.targetModel, diaTile, studio.gridType);
				hexTile.transform.position = new Vector3(10000f, 10000f, 10000f);
			}
			else if(studio.gridType == SpriteBakingStudio.GridType.HorizontalHexagon || 
					studio.gridType == SpriteBakingStudio.GridType.VerticalHexagon)
			{
				SetTile(studio.targetModel, hexTile, studio.gridType);
				diaTile.transform.position = new Vector3(10000f, 10000f, 10000f);
			}			
		}
		catch (NullReferenceException e) { throw e; } catch (UnassignedReferenceException e) { throw e; } catch (DivideByZeroException e) { throw e; }
	}
	
	/// <summary>
	/// Scale is reset to 1 before reading rend.bounds, because bounds are in world space and would
	/// otherwise include the previous scale. The tile is then scaled so its flat width equals the
	/// model's larger horizontal extent.
	/// </summary>
	private static void SetTile(StudioModel model, GameObject tile, SpriteBakingStudio.GridType gridType)
	{
		try 
		{
			Renderer rend = tile.GetComponent<Renderer>();
			if(rend == null) return;
			
			tile.transform.localScale = new Vector3(1f, 1f, 1f);
			tile.transform.position = model.RealBottom;
			
			float maxScale = Mathf.Max(model.GetExactSize().x, model.GetExactSize().z);
			float tileWidth = 0f;
			
			if(gridType == SpriteBakingStudio.GridType.Diamond) 
			{
				// Simplifies to bounds.x / √2: a diamond 2 units across gives a width of about
				// 1.414.
				tileWidth = rend.bounds.size.x / 2f * (1f/Mathf.Sqrt(2f)) * 2f;
			}
			else if(gridType == SpriteBakingStudio.GridType.HorizontalHexagon || 
					gridType == SpriteBakingStudio.GridType.VerticalHexagon)
			{
				// Simplifies to bounds.x · √3/2: a hexagon 2 units across gives a width of about
				// 1.732.
				tileWidth = rend.bounds.size.x / 2f * (Mathf.Sqrt(3f)/2f) * 2f;
			}
			
			// Example: model footprint 3 and tile width 1.5 give scale 2 on X and Z, while Y stays
			// 1.
			float tileScale = maxScale / tileWidth;
			tile.transform.localScale = new Vector3(tile.transform.localScale.x * tileScale, 
													1f, 
													tile.transform.localScale.z * tileScale);
			tile.transform.rotation = Quaternion.identity;
			
			if(gridType == SpriteBakingStudio.GridType.VerticalHexagon) 
			{
				// The vertical hexagon reuses the same tile, turned 90° about the vertical axis at
				// its own position.
				tile.transform.RotateAround(tile.transform.position, Vector3.up, 90f);
			}
		}
		catch (NullReferenceException e) { throw e; } catch (UnassignedReferenceException e) { throw e; } catch (DivideByZeroException e) { throw e; }
	}
	#endregion
	
	#region Save
	/// <summary>
	/// Appends ".png" and writes the encoded bytes, replacing any existing file. Only
	/// FileNotFoundException is logged before rethrowing; other IO errors such as a missing
	/// directory propagate unlogged.
	/// </summary>
	public static void SaveTexture(string dirPath, string fileName, Texture2D tex)
	{
		try
		{
			string path = Path.Combine(dirPath, fileName + ".png");
			byte[] bytes = tex.EncodeToPNG();
			File.WriteAllBytes(path, bytes);
		}
		catch (FileNotFoundException e) 
		{ 
			Debug.LogError(e.Message);
			throw e; 
		}
		catch (NullReferenceException e) { throw e; } catch (UnassignedReferenceException e) { throw e; }
	}

	/// <summary>
	/// Same pattern as SaveTexture, with the ".coord" extension and File.WriteAllText.
	/// </summary>
	public static void SaveCoordinate(string dirPath, string fileName, string text)
	{
		try
		{
			string path = Path.Combine(dirPath, fileName + ".coord");
			File.WriteAllText(path, text);
		}
		catch (FileNotFoundException e) 
		{ 
			Debug.LogError(e.Message);
			throw e; 
		}
		catch (NullReferenceException e) { throw e; } catch (UnassignedReferenceException e) { throw e; }
	}
	#endregion
}
