/*
 * Places a fixed set of camp sheds on the terrain, all drawn from one shared prop model, and runs
 * the search objective around them. Initialize must run first: it loads the model and drops each
 * shed onto the heightmap. Each Update marks which sheds are near enough to draw, projects an
 * on-screen marker for the first shed, and handles the search prompt. Draw and both Intersect
 * methods then act only on sheds that the last Update marked for rendering. Searching the first
 * shed reroutes the helicopter and sets the static completion flag, which Reset clears.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using SkinnedModel;

using fenvoTo.engine.level;
using fenvoTo.engine.math;
using fenvoTo.engine.input;
using fenvoTo.engine.render;
using fenvoTo.engine.physics;

namespace fenvoTo.engine.level
{
	public class sheds
	{
		public const int NUM_SHEDS = 7;

		public const int RENDER_PASS_NORMAL = 1;
		public const int RENDER_PASS_SHADOW = 2;
		public const int RENDER_PASS_REFLECT = 3;

		private static Random m_Rand;

		/// <summary>
		/// One model instance serves every shed; each shed is drawn or tested by giving the prop
		/// that shed's own world matrix just before the call.
		/// </summary>
		private static prop m_ShedProp = new prop();

		/// <summary>
		/// Only X and Z of these entries are kept; Initialize replaces Y with the terrain height.
		/// </summary>
		private static Vector3[] shedPositions = new Vector3[NUM_SHEDS] { new Vector3(59960.0f, 0, 18950), new Vector3(13554, 0, 30617), new Vector3( 29650, 0, 6460), new Vector3(31984, 0, 28724),
																		new Vector3(43620, 0, 52990), new Vector3(61850, 0, 41520), new Vector3(48000, 0, 37000) };

		public ShedStruct[] m_Sheds = new ShedStruct[NUM_SHEDS];

		/// <summary>
		/// Static, so it is shared across instances; becomes true once the first shed has been
		/// searched and the player is within 900 units of it, and stays true until Reset.
		/// </summary>
		public static bool m_Done = false;

		/// <summary>
		/// Projected marker for the first shed; Vector3.Zero means no marker this frame. X and Y
		/// end up divided by depth, and Z becomes a size factor.
		/// </summary>
		public static Vector3 m_MapsPos = Vector3.Zero;

		public void Initialize()
		{
			m_ShedProp.Initialize("models\\Props\\shed00", "textures\\shed00", "textures\\shed00");

			Vector3 normTmp = new Vector3(0, 0, 0);

			for (int i = 0; i < NUM_SHEDS; i++)
			{
				m_Sheds[i].render = false;
				m_Sheds[i].searched = false;

				m_Sheds[i].pos = shedPositions[i];
				// Y is set high before the heightmap query, whose result then becomes the shed's
				// ground height.
				m_Sheds[i].pos.Y = 10000;
				m_Sheds[i].pos.Y = heightmap.Intersect(m_Sheds[i].pos, ref normTmp);
			}
		}
		/// <summary>
		/// Clears progress and flags but keeps the terrain-placed positions, so Initialize does not
		/// need to run again.
		/// </summary>
		public void Reset()
		{
			m_Done = false;
			m_MapsPos = Vector3.Zero;

			for (int i = 0; i < NUM_SHEDS; i++)
			{
				m_Sheds[i].render = false;
				m_Sheds[i].searched = false;
			}
		}
		public void Update(float gameTime, int rqIndex)
		{
			Vector3 viewPosition = fps.GetEyePos();
			float viewYaw = Game1.FPS.GetYaw();
			float viewPitch = Game1.FPS.GetPitch();

			float m_GameTime = Game1.m_GameTime;

			Vector3 vecDir;

			m_MapsPos = Vector3.Zero;

			for (int i = 0; i < NUM_SHEDS; i++)
			{
				m_Sheds[i].render = false;

				vecDir = viewPosition - m_Sheds[i].pos;

				// Squared distances are compared with squared thresholds, which avoids a square
				// root: 8000 units for drawing and 900 units for the search prompt.
				float dist = vecDir.LengthSquared();

				if (dist < (8000.0f * 8000.0f))
				{
					m_Sheds[i].render = true;
					if ((i == 0) && !m_Sheds[i].searched)
					{
						Matrix transform = Game1.m_DataQueue[rqIndex].view * Game1.m_DataQueue[rqIndex].projection;
						m_MapsPos = m_Sheds[i].pos;
						m_MapsPos.Y += 90.0f;
						m_MapsPos = Vector3.Transform(m_MapsPos, transform);
						// After the view-projection transform, Z holds the depth, because
						// Vector3.Transform drops W. Behind the eye or past a depth of 6000 the
						// marker is hidden.
						if (m_MapsPos.Z > 0 && m_MapsPos.Z < 6000)
						{
							m_MapsPos.X = m_MapsPos.X / m_MapsPos.Z;
							m_MapsPos.Y = m_MapsPos.Y / m_MapsPos.Z;
							if (m_MapsPos.Z > 120)
							{
								// Depths past 120 become a marker scale that shrinks with distance
								// and is clamped at 0.5: a depth of 1200 gives 0.8, and any depth
								// of 3000 or more gives 0.5. Depths up to 120 keep their raw value
								// in Z.
								m_MapsPos.Z = 1.0f - m_MapsPos.Z / 6000.0f;
								m_MapsPos.Z = m_MapsPos.Z < 0.5f ? 0.5f : m_MapsPos.Z;
							}
						}
						else
						{
							m_MapsPos = Vector3.Zero;
						}
					}

					if (dist < (900.0f * 900.0f))
					{
						if (!m_Sheds[i].searched)
						{
							// The prompt is rewritten every frame while the player is within 900
							// units of an unsearched shed.
							Game1.m_ButtonMessage[rqIndex] = "Press Y To Search Camp";

							if (input.input.GetUse() == true)
							{

								m_Sheds[i].searched = true;
								// The first shed is the objective: searching it switches the
								// helicopter to the second route at its fourth point, clears the
								// crash and shoot-down state, and places it just past that point
								// facing +Z.
								if (i == 0)
								{
									fenvoTo.engine.render.helicopter.m_CurrentRoute = fenvoTo.engine.render.helicopter.m_Route2;
									fenvoTo.engine.render.helicopter.m_RouteIndex = 3;
									fenvoTo.engine.render.helicopter.m_RouteNumIndex = 3;
									fenvoTo.engine.render.helicopter.m_DrawCrash = false;
									fenvoTo.engine.render.helicopter.m_ShootDown = false;
									Program.GetGame().Huey.m_HeliDir = Vector3.UnitZ;
									Program.GetGame().Huey.m_HeliDirLast = Vector3.UnitZ;
									Program.GetGame().Huey.m_HeliPos = fenvoTo.engine.render.helicopter.m_Route2[3] + Vector3.UnitZ;
								}
							}
						}

						if (m_Sheds[i].searched)
						{
							if (i == 0)
							{
								Game1.m_ButtonMessage[rqIndex] = "Maps To Border Crossing Found";
								m_Done = true;
							}
							else
							{
								Game1.m_ButtonMessage[rqIndex] = "Camp Searched";
							}
						}
					}
				}
			}
		}
		public void Draw(int renderPass, int rqIndex)
		{
			for (int i = 0; i < NUM_SHEDS; i++)
			{
				if (m_Sheds[i].render)
				{
					// Every shed uses the same fixed rotation of 1 radian about Y and differs only
					// in translation; both Intersect methods build the same matrix, so collision
					// matches what is drawn.
					Matrix shedTMp = Matrix.CreateRotationY(1.0f);

					shedTMp.Translation = m_Sheds[i].pos;

					m_ShedProp.m_PropTransform[rqIndex] = shedTMp;
					m_ShedProp.Draw(renderPass, rqIndex);
				}
			}
		}

		/// <summary>
		/// Returns at the first rendered shed, in index order, whose prop reports a ray hit, so the
		/// shed found is not necessarily the nearest one along the ray.
		/// </summary>
		public bool Intersect(ref Vector3 pos, ref Vector3 dir, ref Vector3 normal, ref float lineParam)
		{
			Game1.m_UpdateMutex.WaitOne();
			int renderIndex = Game1.m_DataQueueUpdate;
			Game1.m_UpdateMutex.ReleaseMutex();

			for (int i = 0; i < NUM_SHEDS; i++)
			{
				if (m_Sheds[i].render)
				{
					Matrix shedTMp = Matrix.CreateRotationY(1.0f);

					shedTMp.Translation = m_Sheds[i].pos;

					if (m_ShedProp.IntersectRay(ref pos, ref dir, ref normal, ref lineParam, ref shedTMp))
					{
						return true;
					}
				}
			}

			return false;
		}

		public float Intersect(ref Vector3 pos, ref Vector3 vecTo)
		{
			Game1.m_UpdateMutex.WaitOne();
			int renderIndex = Game1.m_DataQueueUpdate;
			Game1.m_UpdateMutex.ReleaseMutex();

			// Starts at 12000 squared; this value comes back unchanged when no rendered shed
			// reports anything nearer.
			float sqrDist = 144000000;

			for (int i = 0; i < NUM_SHEDS; i++)
			{
				if (m_Sheds[i].render)
				{
					Matrix shedTMp = Matrix.CreateRotationY(1.0f);

					shedTMp.Translation = m_Sheds[i].pos;

					// The shed transform is stored in the update-side queue slot before the
					// distance query.
					m_ShedProp.m_PropTransform[renderIndex] = shedTMp;

					float tmpDist = m_ShedProp.DistanceSqr(ref pos, ref vecTo);

					if (tmpDist < sqrDist)
					{
						sqrDist = tmpDist;
					}
				}
			}

			return sqrDist;
		}
	}
}
