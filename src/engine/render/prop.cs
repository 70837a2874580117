/*
 * Loads a static model as a prop that is both drawn and used for collision. Initialize splits the
 * model's meshes: those named wood, metal, rock or brick become ray-collision geometry tagged with
 * a hit material, a mesh named physics becomes sphere-collision geometry, and all other meshes are
 * drawn. Collision meshes are copied to the CPU once as model-space triangles with precomputed
 * plane normals and offsets, and later tests transform them by the matrix the caller supplies.
 * Owners write a world matrix into the per-queue-slot transform array before Draw or DistanceSqr,
 * which read it back by slot index.
 */
using System;
using System.Collections;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using SkinnedModel;

using fenvoTo.engine.math;
using fenvoTo.engine.render;
using fenvoTo.engine.physics;

using fenvoTo.engine.input;

namespace fenvoTo.engine.render
{
	class camera
	{
		public camera()
		{
		}
	}

	public class prop
	{
		// Different render passes
		public const int RENDER_PASS_NORMAL = 1;
		public const int RENDER_PASS_SHADOW = 2;
		public const int RENDER_PASS_REFLECT = 3;

		public const int MATERIAL_HIT_PHYSICS = 0;
		public const int MATERIAL_HIT_METAL = 1;
		public const int MATERIAL_HIT_WOOD = 2;
		public const int MATERIAL_HIT_ROCK = 3;
		public const int MATERIAL_HIT_BRICK = 4;

		public const uint FLAG_CLEAR = 0x0000;
		public const uint FLAG_NOWALK = 0x0001;
		public const uint FLAG_INTERSECT_RAY = 0x0002;

		private Vector3 m_PropPos = new Vector3(0.0f, 0.0f, 0.0f);
		private Vector3 m_PropOffset = new Vector3(0.0f, 0.0f, 0.0f);

		// Model used to draw model.
		private Model m_PropModel;
		private Matrix[] m_PropObjectTransforms;
		/// <summary>
		/// One world matrix per data-queue slot, so different queue slots can hold different
		/// transforms for the same prop; Initialize sets every slot to identity.
		/// </summary>
		public Matrix[] m_PropTransform = new Matrix[Game1.MAX_DATA_QUEUE];
		private Texture2D m_PropTexture;
		private Texture2D m_PropNormalMap;
		private Texture2D m_PropPhysicsTexture;

		private bool m_HavePartTexture;
		private Texture2D m_PartTexture;

		/// <summary>
		/// Per-mesh draw flag in model mesh order; collision meshes are set to false.
		/// </summary>
		private bool[] m_IsDrawn;

		/// <summary>
		/// PhysicsElement entries, one per collision mesh, in model mesh order.
		/// </summary>
		private ArrayList m_PropPhysics;

		/// <summary>
		/// Last transform used, overwritten by both Draw and DistanceSqr.
		/// </summary>
		private Matrix m_Transform;

		private float m_PropYawItr;
		private float m_PropPitchItr;

		private float m_PropYaw;
		private float m_PropPitch;
		private float m_PropRunYaw;
		private float m_PropRunPitch;
		private float m_PropWalkPitch;

		static Random m_Random = new Random(7);


		/// <summary>
		/// Static, so it is shared by every prop; IntersectRay writes the material of its nearest
		/// hit here and leaves it untouched on a miss.
		/// </summary>
		public static int m_MaterialHitType = MATERIAL_HIT_PHYSICS;

		public ArrayList PropPhysics
		{
			get { return m_PropPhysics; }
		}

		public float PropPhysicsRadius
		{
			// Radius of the first collision mesh; with no collision meshes the ArrayList index
			// throws.
			get { return((PhysicsElement)m_PropPhysics[0]).bSphere.Radius; }
		}

		public Matrix Transform
		{
			get { return (m_Transform); }
			set { m_Transform = value; }
		}

		public void SetPartTexture(string name)
		{
			m_HavePartTexture = true;
			// Draw binds this texture from the second drawn mesh onward.
			m_PartTexture = Program.GetGame().Content.Load<Texture2D>(name);
		}

		public void Initialize(string name, string tex, string norm)
		{
			Initialize(name, tex, norm, 1.0f);
		}

		public void Initialize(string name, string tex, string norm, float scale)
		{
			m_PropModel = Program.GetGame().Content.Load<Model>(name);

			m_PropTexture = Program.GetGame().Content.Load<Texture2D>(tex);
			m_PropPhysicsTexture = Program.GetGame().Content.Load<Texture2D>("textures\\checker");

			m_PropObjectTransforms = new Matrix[m_PropModel.Bones.Count];
			// Absolute bone transforms place each mesh in model space; collision vertices are
			// baked with them below, so later tests only need the caller's world matrix.
			m_PropModel.CopyAbsoluteBoneTransformsTo(m_PropObjectTransforms);

			m_PropPhysics = new ArrayList();

			m_IsDrawn = new bool[m_PropModel.Meshes.Count];

			int meshIndex = 0;
			foreach (ModelMesh mesh in m_PropModel.Meshes)
			{
				m_IsDrawn[meshIndex] = true;
				// Collision meshes are recognised only by name and are never drawn.
				if ((mesh.Name == "wood") || (mesh.Name == "metal") || (mesh.Name == "rock") || (mesh.Name == "brick") || (mesh.Name == "physics"))
				{
					m_IsDrawn[meshIndex] = false;

					PhysicsElement tmpPhysElem = new PhysicsElement();
					tmpPhysElem.flags = FLAG_CLEAR;

					if (mesh.Name == "wood")
					{
						tmpPhysElem.materialType = MATERIAL_HIT_WOOD;
					}
					else if (mesh.Name == "metal")
					{
						tmpPhysElem.materialType = MATERIAL_HIT_METAL;
					}
					else if (mesh.Name == "rock")
					{
						tmpPhysElem.materialType = MATERIAL_HIT_ROCK;
					}
					else if (mesh.Name == "brick")
					{
						tmpPhysElem.materialType = MATERIAL_HIT_BRICK;
					}
					else if (mesh.Name != "physics")
					{
						tmpPhysElem.materialType = MATERIAL_HIT_PHYSICS;
					}

					// Material meshes become ray targets for IntersectRay, while the physics mesh
					// is used only by IntersectSphere.
					if (mesh.Name != "physics")
					{
						tmpPhysElem.flags = tmpPhysElem.flags | FLAG_INTERSECT_RAY;
					}
					else
					{
						tmpPhysElem.flags = tmpPhysElem.flags | FLAG_NOWALK;
					}

					// Only the first mesh part of a collision mesh is read, and its indices are
					// read as 16-bit values.
					tmpPhysElem.numPrim = mesh.MeshParts[0].PrimitiveCount;
					tmpPhysElem.numVert = mesh.MeshParts[0].NumVertices;
					tmpPhysElem.name = mesh.Name;

					//Create Storage For CPU Copy Of Index Buffer
					tmpPhysElem.indexBuff = new short[tmpPhysElem.numPrim * 3];
					tmpPhysElem.vertxBuff = new VertexFormat[tmpPhysElem.numVert];
					tmpPhysElem.meshTris = new MeshTriangles[tmpPhysElem.numPrim];
					tmpPhysElem.bSphere = mesh.BoundingSphere;

					// Only the radius is scaled; the centre and vertices keep their model-space
					// size.
					tmpPhysElem.bSphere.Radius *= scale;

					//Copy Index Buffer To CPU
					mesh.IndexBuffer.GetData<short>(tmpPhysElem.indexBuff);
					mesh.VertexBuffer.GetData<VertexFormat>(tmpPhysElem.vertxBuff);

					Matrix matTmp = m_PropObjectTransforms[mesh.ParentBone.Index];

					tmpPhysElem.bSphere.Center = Vector3.Transform(tmpPhysElem.bSphere.Center, matTmp);
					for (int i = 0; i < tmpPhysElem.numVert; i++)
					{
						tmpPhysElem.vertxBuff[i].pos = Vector3.Transform(tmpPhysElem.vertxBuff[i].pos, matTmp);
					}

					int iStart = 0;
					int jStart = 0;

					for (int i = 0; i < tmpPhysElem.numPrim; i++)
					{
						short idx0 = tmpPhysElem.indexBuff[iStart++];
						short idx1 = tmpPhysElem.indexBuff[iStart++];
						short idx2 = tmpPhysElem.indexBuff[iStart++];

						Vector3 vP0 = tmpPhysElem.vertxBuff[idx0].pos;
						Vector3 vP1 = tmpPhysElem.vertxBuff[idx1].pos;
						Vector3 vP2 = tmpPhysElem.vertxBuff[idx2].pos;

						tmpPhysElem.meshTris[jStart].p0 = vP0;
						tmpPhysElem.meshTris[jStart].p1 = vP1;
						tmpPhysElem.meshTris[jStart].p2 = vP2;
						
						Vector3 v0 = vP1 - vP0;
						Vector3 v1 = vP2 - vP0;

						// The normal is (p2 - p0) x (p1 - p0), normalised; with offset = -n·p0 the
						// triangle's plane is n·x + offset = 0, so n·x + offset gives the signed
						// distance of any point x from it.
						Vector3.Cross(ref v1, ref v0, out tmpPhysElem.meshTris[jStart].n);
						tmpPhysElem.meshTris[jStart].n.Normalize();

						Vector3.Dot(ref tmpPhysElem.meshTris[jStart].n, ref vP0, out tmpPhysElem.meshTris[jStart].offset);
						tmpPhysElem.meshTris[jStart].offset = -tmpPhysElem.meshTris[jStart].offset;

						jStart++;
					}

					m_PropPhysics.Add(tmpPhysElem);
				}

				foreach (ModelMeshPart part in mesh.MeshParts)
				{
					// Every part is switched to the game's shared effect, which Draw configures
					// before each mesh.
					part.Effect = Game1.GetEffect();
				}
				meshIndex++;
			}

			for (int i = 0; i < Game1.MAX_DATA_QUEUE; i++)
			{
				m_PropTransform[i] = Matrix.Identity;
			}
		}

		public void Update(float gameTime, int rqIndex)
		{
			Vector3 viewPosition = fps.GetEyePosAdjust();
			float viewYaw = Game1.FPS.GetYaw();
			float viewPitch = Game1.FPS.GetPitch();

			float m_GameTime = Game1.m_GameTime;
		}

		/*
		*	Function Draw.
		*	Purporse: Draws prop to screen.
		*/
		public void Draw(int renderPass, int rqIndex)
		{
			m_Transform = m_PropTransform[rqIndex];

			Game1.EffectParametersStruct effectParams = Game1.GetEffectParams();

			// The reflect pass uses the same technique as the normal pass; any other pass value
			// leaves the effect's current technique in place.
			Game1.GetDevice().RenderState.CullMode = CullMode.CullCounterClockwiseFace;

			if (renderPass == RENDER_PASS_NORMAL)
			{
				Game1.GetEffect().CurrentTechnique = effectParams.m_T_Prop;
			}
			else if (renderPass == RENDER_PASS_SHADOW)
			{
				Game1.GetEffect().CurrentTechnique = effectParams.m_T_PropShadow;
			}
			else if (renderPass == RENDER_PASS_REFLECT)
			{
				Game1.GetEffect().CurrentTechnique = effectParams.m_T_Prop;
			}

			effectParams.m_ColorMap1.SetValue(m_PropTexture);

				//Start Processing

				int elemIndex = 0;
				int meshIndex = 0;
				foreach (ModelMesh mesh in m_PropModel.Meshes)
				{
					if (m_IsDrawn[meshIndex++] == true)
					{
						foreach (Effect currentEffect in mesh.Effects)
						{
							if (currentEffect != null)
							{
								// World is the mesh's bone transform followed by the prop's world
								// matrix; the same matrix with translation cleared is passed as
								// the rotation matrix, so it still carries any scale.
								Matrix matTmp = m_PropObjectTransforms[mesh.ParentBone.Index] * m_Transform;

								effectParams.m_matWorld.SetValue(matTmp);

								matTmp.Translation = Vector3.Zero;

								effectParams.m_matRotation.SetValue(matTmp);

								// The part texture replaces the main one from the second drawn
								// mesh and stays bound for the remaining meshes in this call.
								if((elemIndex == 1) && (m_HavePartTexture == true))
								{
									effectParams.m_ColorMap1.SetValue(m_PartTexture);
								}

								Game1.GetEffect().CommitChanges();
							}
						}

						mesh.Draw();

						elemIndex++;
					}
				}
		}

		public bool IntersectRay(ref Vector3 origin, ref Vector3 direction, ref Vector3 normal, ref float lineParam, ref Matrix matTmp)
		{
			Game1.m_UpdateMutex.WaitOne();
			int renderIndex = Game1.m_DataQueueRender;
			Game1.m_UpdateMutex.ReleaseMutex();

			// Normals only need the rotation, so the translation is cleared from a copy;
			// tmpMatNorm is static and shared by all props.
			tmpMatNorm = matTmp;
			tmpMatNorm.Translation = Vector3.Zero;
			Ray tmpRay = new Ray(origin, direction);

			float hitDist = 12000.0f;

			foreach (PhysicsElement tmpPhysElem in m_PropPhysics)
			{
				if (((tmpPhysElem.flags & FLAG_INTERSECT_RAY) == FLAG_INTERSECT_RAY))
				{
					BoundingSphere bSphere = tmpPhysElem.bSphere;
					// Broad phase: the sphere centre is moved by the translation only, not
					// rotated, and its radius is quadrupled before the ray test.
					bSphere.Center = bSphere.Center + matTmp.Translation;
					bSphere.Radius *= 4.0f;
					float? tmp = bSphere.Intersects(tmpRay);
					if(tmp.HasValue == true)
					{
						for (int i = 0; i < tmpPhysElem.numPrim; i++)
						{
							Vector3 vA = Vector3.Transform(tmpPhysElem.meshTris[i].p0, matTmp);
							Vector3 vB = Vector3.Transform(tmpPhysElem.meshTris[i].p1, matTmp);
							Vector3 vC = Vector3.Transform(tmpPhysElem.meshTris[i].p2, matTmp);

							float floatHitDist = 0.0f;

							// Keeps the nearest triangle hit below 12000 across all ray-target
							// meshes; its material and rotated normal are what the caller
							// receives.
							if (math.math.IntersectRayTriangle(ref origin, ref direction, ref vA, ref vB, ref vC, ref floatHitDist)  && floatHitDist < hitDist)
							{
								m_MaterialHitType = tmpPhysElem.materialType;

								hitDist = floatHitDist;

								Vector3 fromEdge0 = vB - vA;
								Vector3 fromEdge1 = vC - vA;

								normal = Vector3.Transform(tmpPhysElem.meshTris[i].n, tmpMatNorm);
							}
						}
					}
				}
			}

			// On a miss, lineParam and normal keep whatever values the caller passed in.
			if (hitDist < 12000.0f)
			{
				lineParam = hitDist;
				return true;
			}
			else
			{
				return false;
			}
		}

		private static Matrix tmpMatNorm = Matrix.Identity;
		private static MeshTriangles tmpTriangle = new MeshTriangles();

		/// <summary>
		/// Reports triangles of the physics mesh that the sphere penetrates from their front side.
		/// numHit is not reset, so hits are appended after any the caller already counted, and the
		/// result is true whenever numHit ends above zero.
		/// </summary>
		public bool IntersectSphere(ref BoundingSphere sphere, ref Vector3[] normal, ref float[] lineParam, ref int numHit, ref Matrix matTmp, int maxTest)
		{
			float hitDist = 0.0f;

			tmpMatNorm = matTmp;
			tmpMatNorm.Translation = Vector3.Zero;
			
			foreach (PhysicsElement physElem in m_PropPhysics)
			{
				if (((physElem.flags & FLAG_NOWALK) == FLAG_NOWALK))
				{
					bool bx;
					BoundingSphere bSphere = physElem.bSphere;
					bSphere.Center = bSphere.Center + matTmp.Translation;
					bSphere.Radius *= 4.0f;
					bSphere.Intersects(ref sphere, out bx);
					if(bx == true)
					{
						hitDist = 0.0f;

						for (int i = 0; i < physElem.numPrim; i++)
						{
							bool mask = false;

							tmpTriangle.p0 = Vector3.Transform(physElem.meshTris[i].p0, matTmp);
							tmpTriangle.p1 = Vector3.Transform(physElem.meshTris[i].p1, matTmp);
							tmpTriangle.p2 = Vector3.Transform(physElem.meshTris[i].p2, matTmp);
							tmpTriangle.n = Vector3.Transform(physElem.meshTris[i].n, tmpMatNorm);

							Vector3.Dot(ref tmpTriangle.n, ref tmpTriangle.p0, out tmpTriangle.offset);
							tmpTriangle.offset = -tmpTriangle.offset;
							// Signed distance of the sphere centre from the triangle plane; only a
							// distance from zero up to, but not including, the radius counts.
							Vector3.Dot(ref tmpTriangle.n, ref sphere.Center, out hitDist);
							hitDist += tmpTriangle.offset;

							if ((hitDist >= 0) && (hitDist < sphere.Radius))
							{					
								Vector3 vClosest, f0, f1, f2, edge;

								// Projects the centre onto the plane, then checks it against each
								// edge. cross(edge, n) points inward for this winding, so a
								// negative dot product from the edge midpoint means the point is
								// outside. Example: p0 (0,0,0), p1 (1,0,0), p2 (0,1,0) give n
								// (0,0,-1); edge one's inward vector is (0,1,0), and the point
								// (0.25,0.25,0) yields 0.25. Contacts whose projection falls
								// outside the triangle, such as against an edge or corner, are not
								// reported.
								vClosest = sphere.Center - tmpTriangle.n * hitDist;
								mask = true;

								float d0 = 0.0f, d1 = 0.0f, d2 = 0.0f;
								Vector3 cross;

								//Calculate Edge 1
								edge = tmpTriangle.p1 - tmpTriangle.p0;
								f0 = vClosest - (tmpTriangle.p0 + (edge * 0.5f));
								Vector3.Cross(ref edge, ref tmpTriangle.n, out cross);

								Vector3.Dot(ref f0, ref cross, out d0);

								if (d0 < 0)
								{								
									mask = false;
								}

								//Calculate Edge 2
								edge = tmpTriangle.p2 - tmpTriangle.p1;
								f1 = vClosest - (tmpTriangle.p1 + (edge * 0.5f));
								Vector3.Cross(ref edge, ref tmpTriangle.n, out cross);

								Vector3.Dot(ref f1, ref cross, out d1);

								if (d1 < 0)
								{								
									mask = false;
								}

								//Calculate Edge 3
								edge = tmpTriangle.p0 - tmpTriangle.p2;
								f2 = vClosest - (tmpTriangle.p2 + (edge * 0.5f));
								Vector3.Cross(ref edge, ref tmpTriangle.n, out cross);

								Vector3.Dot(ref f2, ref cross, out d2);

								if (d2 < 0)
								{								
									mask = false;
								}

								if (mask == true)
								{
									//Save Data
									lineParam[numHit] = sphere.Radius - hitDist;
									normal[numHit] = tmpTriangle.n;
									numHit++;
									// Returns once numHit passes maxTest, which is after index
									// maxTest has been written, so the arrays need maxTest + 1
									// entries when numHit starts at zero.
									if (numHit > maxTest)
									{
										return true;
									}
								}
							}
						}
					}
				}
			}

			if (numHit > 0)
			{
				return true;
			}

			return false;
		}

		public float DistanceSqr(ref Vector3 origin, ref Vector3 vecTo)
		{
			float phyRadius = 0.0f;

			return DistanceSqr(ref origin, ref vecTo, ref phyRadius);
		}

		/// <summary>
		/// Finds the collision mesh whose sphere centre is nearest to origin, using the transform
		/// in the render-side queue slot, and counts every collision mesh whatever its flags. vecTo
		/// receives origin minus that centre and phyRadius its radius; if none is within 12000, the
		/// method returns 12000 squared and leaves both unchanged.
		/// </summary>
		public float DistanceSqr(ref Vector3 origin, ref Vector3 vecTo, ref float phyRadius)
		{
			Game1.m_UpdateMutex.WaitOne();
			int renderIndex = Game1.m_DataQueueRender;
			Game1.m_UpdateMutex.ReleaseMutex();

			float sqrDist = 12000.0f * 12000.0f;

			// Only the translation of this transform places the spheres; the rotation is not
			// applied to their centres.
			m_Transform = m_PropTransform[renderIndex];

			foreach (PhysicsElement tmpPhysElem in m_PropPhysics)
			{
				BoundingSphere bSphere = tmpPhysElem.bSphere;
				bSphere.Center = bSphere.Center + m_Transform.Translation;

				Vector3 position = origin - bSphere.Center;

				float tmp = position.LengthSquared();
				if (tmp < sqrDist)
				{
					sqrDist = tmp;
					vecTo = position;
					phyRadius = tmpPhysElem.bSphere.Radius;
				}
			}

			return sqrDist;
		}
	}
}
