/*
 * Caches handles to the parameters and techniques of one compiled shader effect, so render code
 * can set values and pick techniques through fields rather than looking up names at each use. The
 * nested class holds one public field per shader parameter or technique. Its single method fills
 * every field by name from the effect it is given. The fields stay null until that call, so it has
 * to run once the effect is loaded and before any renderer reads them. A plain struct for menu
 * data sits in the same partial class.
 */
#region Using Statements
using System;
using Microsoft.Win32;
using fenvoTo.engine;
using fenvoTo.engine.render;
using fenvoTo.engine.physics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion

namespace fenvoTo
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Hardcoded parameters names for shader effects
        /// </summary>
        public class EffectParametersStruct
        {
            #region "Data"


            // Matrices
            public EffectParameter m_matViewProj;       // View * Projection matrix
            public EffectParameter m_matWorld;          // World matrix
            public EffectParameter m_matView;           // View matrix
            public EffectParameter m_matProjection;     // Projection matrix
            public EffectParameter m_matRotation;       // Rotation matrix
            public EffectParameter m_matWorldViewProj;  // World * View * Projection matrix
            public EffectParameter m_matTexProj;      	// Light View * Light Proj * Uv scale
            public EffectParameter m_matTexProj0;       // Light View * Light Proj * Uv scale
            public EffectParameter m_matTexProj1;       // Light View * Light Proj * Uv scale
            public EffectParameter m_matLightViewProj;  // Light View * Light Proj ( For Shadow Rendering )
            public EffectParameter m_matLightViewProj0; // Light View * Light Proj ( For Shadow Rendering )
            public EffectParameter m_matLightViewProj1; // Light View * Light Proj ( For Shadow Rendering )
            public EffectParameter m_matLightViewProj2; // Light View * Light Proj ( For Shadow Rendering )
            public EffectParameter m_matLightViewProj3; // Light View * Light Proj ( For Shadow Rendering )
            public EffectParameter m_matBones;          // Array of bone transforms for skinned characters
            public EffectParameter m_intLightMatrice;   // Algorithm of transformation matrix

            // Lighting vectors
            public EffectParameter m_vecLightDir;       // Lighting direction
            public EffectParameter m_vecLightPos;       // Lighting position
            public EffectParameter m_vecAmbientLight;
            public EffectParameter m_vecDiffuseLight;

            // Vectors
            public EffectParameter m_vecOrigin;
            public EffectParameter m_vecDepthTexOffset;
            public EffectParameter m_vecEyePos;
            public EffectParameter m_vecQuantizedEyePos;
            public EffectParameter m_vecNearPlane;
            public EffectParameter m_vecWorldPos;
            public EffectParameter m_vecTextureOffset;
            public EffectParameter m_vecInstanceData;
            public EffectParameter m_vecWindPos;
            public EffectParameter m_vecVisability;

            // Colors
            public EffectParameter m_uvDisplacement;
            /// <summary>
            /// Twenty handles in all: ColorMap0 through ColorMap15, then the lettered X, Y, Z and
            /// D. Each is filled from the effect parameter whose name is the field name without the
            /// m_ prefix.
            /// </summary>
            public EffectParameter m_ColorMap0;
            public EffectParameter m_ColorMap1;
            public EffectParameter m_ColorMap2;
            public EffectParameter m_ColorMap3;
            public EffectParameter m_ColorMap4;
            public EffectParameter m_ColorMap5;
            public EffectParameter m_ColorMap6;
            public EffectParameter m_ColorMap7;
            public EffectParameter m_ColorMap8;
            public EffectParameter m_ColorMap9;
            public EffectParameter m_ColorMap10;
            public EffectParameter m_ColorMap11;
            public EffectParameter m_ColorMap12;
            public EffectParameter m_ColorMap13;
            public EffectParameter m_ColorMap14;
            public EffectParameter m_ColorMap15;
            public EffectParameter m_ColorMapX;
            public EffectParameter m_ColorMapY;
            public EffectParameter m_ColorMapZ;
            public EffectParameter m_ColorMapD;
            public EffectParameter m_hGaussianScale;
            public EffectParameter m_vGaussianScale;

            // Floats
            public EffectParameter m_fBloomThresh;
            public EffectParameter m_fBloomIntensity;
            public EffectParameter m_fBaseIntensity;
            public EffectParameter m_fBloomSaturation;
            public EffectParameter m_fBaseSaturation;
            public EffectParameter m_fConstLOD;
            public EffectParameter m_fNumInstance;
            /// <summary>
            /// The shader names behind this field and the next lack the f prefix that the fields
            /// carry; see their lookups in InitEffectParams.
            /// </summary>
            public EffectParameter m_fIndicatorAlpha;
            public EffectParameter m_fDamageBlend;
            public EffectParameter m_fExposureLevel;
            public EffectParameter m_fFadeScalar;
            public EffectParameter m_fRand;
            public EffectParameter m_fPlantAlpha;

            // Bool
            public EffectParameter m_bSighted;
            

            /// <summary>
            /// Technique handles come from the same effect as the parameters, and each key is its
            /// field name without m_. XNA draws with whichever technique is assigned to the
            /// effect's CurrentTechnique, so picking one through these fields needs no string
            /// lookup.
            /// </summary>
            public EffectTechnique m_T_TerrainDepth;
            public EffectTechnique m_T_TerrainTexture;
            public EffectTechnique m_T_TerrainTextureLOD;
            public EffectTechnique m_T_TerrainTextureSimple;
            public EffectTechnique m_T_TerrainTextureReflect;
            public EffectTechnique m_T_TerrainTextureRefract;
            public EffectTechnique m_T_TerrainTextureShadow;
            public EffectTechnique m_T_TerrainDeffered;

            public EffectTechnique m_T_TerrainGrassGrid;
            public EffectTechnique m_T_TerrainGrassGridNoShade;
            public EffectTechnique m_T_TerrainGrass;

            public EffectTechnique m_T_PostBloom;
            public EffectTechnique m_T_PostTerrian;
            public EffectTechnique m_T_PostCombine;
            public EffectTechnique m_T_CopyTex;
            public EffectTechnique m_T_CopyTexAlpha;
            public EffectTechnique m_T_DrawReticle;

            public EffectTechnique m_T_Tree01;
            public EffectTechnique m_T_Tree01Fade;
            public EffectTechnique m_T_Tree01FadeReflection;
            public EffectTechnique m_T_TreeShadow;
            public EffectTechnique m_T_TreeShadowLayered;

            /// <summary>
            /// The 360 variants are separate techniques with their own keys in InitEffectParams,
            /// not options on the fields above.
            /// </summary>
            public EffectTechnique m_T_Tree01Fade360;
            public EffectTechnique m_T_Tree01FadeReflection360;
            public EffectTechnique m_T_TreeShadow360;

            public EffectTechnique m_T_TreeLODFade;
            public EffectTechnique m_T_TreeLODFadeReflect;

            public EffectTechnique m_T_TreeGridLOD;
            public EffectTechnique m_T_TreeGridLODReflect;

            public EffectTechnique m_T_Tree01NoLight;

            public EffectTechnique m_T_FPSWeapon;
            public EffectTechnique m_T_FPSWeaponBlink;
            public EffectTechnique m_T_FPSWeaponMenu;
            public EffectTechnique m_T_FPSWeaponShadow;
            
            public EffectTechnique m_T_CanPlants;
            public EffectTechnique m_T_CanPlantsShadow;

            public EffectTechnique m_T_LandMine;
            public EffectTechnique m_T_LandMineBlown;

            public EffectTechnique m_T_Prop;
            public EffectTechnique m_T_PropShadow;

            public EffectTechnique m_T_Badguy;
            public EffectTechnique m_T_BadguyLOD;
            public EffectTechnique m_T_BadguyShadow;

            public EffectTechnique m_T_Water;
            public EffectTechnique m_T_UnderWater;

            public EffectTechnique m_T_SkyBoxTextureClamp;
            public EffectTechnique m_T_SkyBoxReflect;

            public EffectTechnique m_T_Particle;
            public EffectTechnique m_T_PostParticle;

            public EffectTechnique m_T_FogShader;
            public EffectTechnique m_T_HDRDownSample;
            public EffectTechnique m_T_HDRGaussianBlurHorz;
            public EffectTechnique m_T_HDRGaussianBlurVert;
            public EffectTechnique m_T_HDRToneMap;
            public EffectTechnique m_T_GaussianBlurGreenHorz;
            public EffectTechnique m_T_GaussianBlurGreenVert;
            public EffectTechnique m_T_PresentToBackBuffer;

            public EffectTechnique m_T_DrawMap;
            #endregion

            /// <summary>
            /// Initializes the parameters and techniques with names
            /// </summary>
            public void InitEffectParams(Effect mEffect)
            {
                // Reassigns every field from mEffect, one independent lookup per line, so the
                // order of the lookups does not matter. A later call with a different effect
                // rebinds all handles to it. The handles belong to that effect instance, so values
                // set through them change only that effect. A null mEffect throws on this first
                // line before any field changes.
                m_matViewProj = mEffect.Parameters["matViewProj"];
                m_matWorld = mEffect.Parameters["matWorld"];
                // XNA's Parameters indexer returns null for a name the effect does not declare, so
                // a missing or mistyped key leaves its field null with no error here; the failure
                // appears only where that field is first used.
                m_matView = mEffect.Parameters["matView"];
                m_matProjection = mEffect.Parameters["matProjection"];
                m_matWorldViewProj = mEffect.Parameters["matWorldViewProj"];
                m_matRotation = mEffect.Parameters["matRotation"];
                // matTexProj, matTexProj0 and matTexProj1 are three distinct effect parameters
                // with separate handles, although their fields share one descriptive comment; each
                // has to be set on its own.
                m_matTexProj = mEffect.Parameters["matTexProj"];
                m_matTexProj0 = mEffect.Parameters["matTexProj0"];
                m_matTexProj1 = mEffect.Parameters["matTexProj1"];
                // Likewise matLightViewProj and the numbered matLightViewProj0 to
                // matLightViewProj3 are five separate parameters, so setting one leaves the other
                // four untouched.
                m_matLightViewProj = mEffect.Parameters["matLightViewProj"];
                m_matLightViewProj0 = mEffect.Parameters["matLightViewProj0"];
                m_matLightViewProj1 = mEffect.Parameters["matLightViewProj1"];
                m_matLightViewProj2 = mEffect.Parameters["matLightViewProj2"];
                m_matLightViewProj3 = mEffect.Parameters["matLightViewProj3"];
                // One handle covers the whole bone array; XNA allows setting every element at once
                // through it or reaching single elements through its Elements collection.
                m_matBones = mEffect.Parameters["matBones"];
                m_intLightMatrice = mEffect.Parameters["intLightMatrice"];
                m_vecLightDir = mEffect.Parameters["vecLightDir"];
                m_vecLightPos = mEffect.Parameters["vecLightPos"];
                m_vecAmbientLight = mEffect.Parameters["vecAmbientLight"];
                m_vecDiffuseLight = mEffect.Parameters["vecDiffuseLight"];
                m_vecOrigin = mEffect.Parameters["vecOrigin"];
                m_vecDepthTexOffset = mEffect.Parameters["vecDepthTexOffset"];
                m_vecEyePos = mEffect.Parameters["vecEyePos"];
                m_vecQuantizedEyePos = mEffect.Parameters["vecQuantizedEyePos"];
                m_vecNearPlane = mEffect.Parameters["vecNearPlane"];
                m_vecWorldPos = mEffect.Parameters["vecWorldPos"];
                m_vecTextureOffset = mEffect.Parameters["vecTextureOffset"];
                m_vecInstanceData = mEffect.Parameters["vecInstanceData"];
                m_vecWindPos = mEffect.Parameters["vecWindPos"];
                // Key and field both use the spelling vecVisability; the string has to match the
                // effect's own name, so renaming only one side makes this lookup miss.
                m_vecVisability = mEffect.Parameters["vecVisability"];
                m_uvDisplacement = mEffect.Parameters["uvDisplacement"];
                // The numbered keys run from ColorMap0 to ColorMap15 with no gaps; ColorMap5, for
                // example, reads the parameter named exactly "ColorMap5".
                m_ColorMap0 = mEffect.Parameters["ColorMap0"];
                m_ColorMap1 = mEffect.Parameters["ColorMap1"];
                m_ColorMap2 = mEffect.Parameters["ColorMap2"];
                m_ColorMap3 = mEffect.Parameters["ColorMap3"];
                m_ColorMap4 = mEffect.Parameters["ColorMap4"];
                m_ColorMap5 = mEffect.Parameters["ColorMap5"];
                m_ColorMap6 = mEffect.Parameters["ColorMap6"];
                m_ColorMap7 = mEffect.Parameters["ColorMap7"];
                m_ColorMap8 = mEffect.Parameters["ColorMap8"];
                m_ColorMap9 = mEffect.Parameters["ColorMap9"];
                m_ColorMap10 = mEffect.Parameters["ColorMap10"];
                m_ColorMap11 = mEffect.Parameters["ColorMap11"];
                m_ColorMap12 = mEffect.Parameters["ColorMap12"];
                m_ColorMap13 = mEffect.Parameters["ColorMap13"];
                m_ColorMap14 = mEffect.Parameters["ColorMap14"];
                m_ColorMap15 = mEffect.Parameters["ColorMap15"];
                m_ColorMapX = mEffect.Parameters["ColorMapX"];
                m_ColorMapY = mEffect.Parameters["ColorMapY"];
                m_ColorMapZ = mEffect.Parameters["ColorMapZ"];
                m_ColorMapD = mEffect.Parameters["ColorMapD"];
                m_hGaussianScale = mEffect.Parameters["hGaussianScale"];
                m_vGaussianScale = mEffect.Parameters["vGaussianScale"];
                m_fBloomThresh = mEffect.Parameters["fBloomThresh"];
                m_fBloomIntensity = mEffect.Parameters["fBloomIntensity"];
                m_fBaseIntensity = mEffect.Parameters["fBaseIntensity"];
                m_fBloomSaturation = mEffect.Parameters["fBloomSaturation"];
                m_fBaseSaturation = mEffect.Parameters["fBaseSaturation"];
                m_fConstLOD = mEffect.Parameters["fConstLOD"];
                m_fNumInstance = mEffect.Parameters["fNumInstance"];
                // These two keys drop the f prefix their fields carry: m_fIndicatorAlpha reads
                // "indicatorAlpha" and m_fDamageBlend reads "damageBlend", so the key cannot be
                // derived from the field name here.
                m_fIndicatorAlpha = mEffect.Parameters["indicatorAlpha"];
                m_fDamageBlend = mEffect.Parameters["damageBlend"];
                m_fExposureLevel = mEffect.Parameters["fExposureLevel"];
                m_fFadeScalar = mEffect.Parameters["fFadeScalar"];
                // fPlantAlpha is read before fRand, the reverse of the declaration order; with
                // independent lookups this has no effect.
                m_fPlantAlpha = mEffect.Parameters["fPlantAlpha"];
                m_fRand = mEffect.Parameters["fRand"];
                // bSighted is a bool parameter; its handle is filled the same way as the numeric
                // ones, and XNA sets it through SetValue with a bool.
                m_bSighted = mEffect.Parameters["bSighted"];

                // Techniques go through the Techniques collection by name under the same rule: a
                // name the effect lacks gives a null handle, which is stored without complaint.
                m_T_TerrainDepth = mEffect.Techniques["T_TerrainDepth"];
                m_T_TerrainTexture = mEffect.Techniques["T_TerrainTexture"];
                m_T_TerrainTextureLOD = mEffect.Techniques["T_TerrainTextureLOD"];
                m_T_TerrainTextureSimple = mEffect.Techniques["T_TerrainTextureSimple"];
                m_T_TerrainTextureReflect = mEffect.Techniques["T_TerrainTextureReflect"];
                m_T_TerrainTextureRefract = mEffect.Techniques["T_TerrainTextureRefract"];
                m_T_TerrainTextureShadow = mEffect.Techniques["T_TerrainTextureShadow"];
                // The key must match the technique name in the effect exactly, including the
                // spelling T_TerrainDeffered; the field copies that spelling.
                m_T_TerrainDeffered = mEffect.Techniques["T_TerrainDeffered"];
                m_T_TerrainGrassGrid = mEffect.Techniques["T_TerrainGrassGrid"];
                m_T_TerrainGrassGridNoShade = mEffect.Techniques["T_TerrainGrassGridNoShade"];
                m_T_TerrainGrass = mEffect.Techniques["T_TerrainGrass"];
                m_T_PostBloom = mEffect.Techniques["T_PostBloom"];
                // Likewise the key T_PostTerrian has to match the effect's name letter for letter;
                // changing it in code alone leaves this handle null.
                m_T_PostTerrian = mEffect.Techniques["T_PostTerrian"];
                m_T_PostCombine = mEffect.Techniques["T_PostCombine"];
                m_T_CopyTex = mEffect.Techniques["T_CopyTex"];
                m_T_CopyTexAlpha = mEffect.Techniques["T_CopyTexAlpha"];
                m_T_DrawReticle = mEffect.Techniques["T_DrawReticle"];
                m_T_Tree01 = mEffect.Techniques["T_Tree01"];
                m_T_Tree01Fade = mEffect.Techniques["T_Tree01Fade"];
                m_T_Tree01FadeReflection = mEffect.Techniques["T_Tree01FadeReflection"];
                m_T_TreeShadow = mEffect.Techniques["T_TreeShadow"];
                m_T_TreeShadowLayered = mEffect.Techniques["T_TreeShadowLayered"];
                m_T_Tree01Fade360 = mEffect.Techniques["T_Tree01Fade360"];
                m_T_Tree01FadeReflection360 = mEffect.Techniques["T_Tree01FadeReflection360"];
                m_T_TreeShadow360 = mEffect.Techniques["T_TreeShadow360"];
                // T_Tree01NoLight is looked up here, ahead of the LOD and grid tree techniques,
                // although its field is declared after them.
                m_T_Tree01NoLight = mEffect.Techniques["T_Tree01NoLight"];
                m_T_TreeLODFade = mEffect.Techniques["T_TreeLODFade"];
                m_T_TreeLODFadeReflect = mEffect.Techniques["T_TreeLODFadeReflect"];
                m_T_TreeGridLOD = mEffect.Techniques["T_TreeGridLOD"];
                m_T_TreeGridLODReflect = mEffect.Techniques["T_TreeGridLODReflect"];
                // The menu variant is read before the plain weapon technique; as with every lookup
                // here, the order is free.
                m_T_FPSWeaponMenu = mEffect.Techniques["T_FPSWeaponMenu"];
                m_T_FPSWeapon = mEffect.Techniques["T_FPSWeapon"];
                m_T_FPSWeaponBlink = mEffect.Techniques["T_FPSWeaponBlink"];
                m_T_FPSWeaponShadow = mEffect.Techniques["T_FPSWeaponShadow"];
                m_T_CanPlants = mEffect.Techniques["T_CanPlants"];
                m_T_CanPlantsShadow = mEffect.Techniques["T_CanPlantsShadow"];
                m_T_LandMine = mEffect.Techniques["T_LandMine"];
                m_T_LandMineBlown = mEffect.Techniques["T_LandMineBlown"];
                m_T_Prop = mEffect.Techniques["T_Prop"];
                m_T_PropShadow = mEffect.Techniques["T_PropShadow"];
                m_T_Badguy = mEffect.Techniques["T_Badguy"];
                m_T_BadguyLOD = mEffect.Techniques["T_BadguyLOD"];
                m_T_BadguyShadow = mEffect.Techniques["T_BadguyShadow"];
                m_T_Water = mEffect.Techniques["T_Water"];
                m_T_UnderWater = mEffect.Techniques["T_UnderWater"];
                m_T_SkyBoxTextureClamp = mEffect.Techniques["T_SkyBoxTextureClamp"];
                m_T_SkyBoxReflect = mEffect.Techniques["T_SkyBoxReflect"];
                m_T_Particle = mEffect.Techniques["T_Particle"];
                m_T_PostParticle = mEffect.Techniques["T_PostParticle"];
                m_T_FogShader = mEffect.Techniques["T_FogShader"];
                m_T_HDRDownSample = mEffect.Techniques["T_HDRDownSample"];
                m_T_HDRGaussianBlurHorz = mEffect.Techniques["T_HDRGaussianBlurHorz"];
                m_T_HDRGaussianBlurVert = mEffect.Techniques["T_HDRGaussianBlurVert"];
                m_T_HDRToneMap = mEffect.Techniques["T_HDRToneMap"];
                m_T_GaussianBlurGreenHorz = mEffect.Techniques["T_GaussianBlurGreenHorz"];
                m_T_GaussianBlurGreenVert = mEffect.Techniques["T_GaussianBlurGreenVert"];
                m_T_PresentToBackBuffer = mEffect.Techniques["T_PresentToBackBuffer"];
                // After this last lookup, each field holds either a handle into mEffect or null.
                // The method returns nothing and checks none of them, so code that may run with an
                // effect lacking a name should test the field first.
                m_T_DrawMap = mEffect.Techniques["T_DrawMap"];
            }
        }

        /// <summary>
        /// A value type describing one menu: its name, an option count and three arrays. Copying it
        /// copies only the array references, so copies share and can alter the same next, prev and
        /// options arrays. A default instance has a null name and null arrays, and nothing here
        /// ties numberOptions to any array length.
        /// </summary>
        public struct MenuOptions
        {
            public string name;
            public int numberOptions;
            public int[] next;
            public int[] prev;
            public string[] options;
        }
    }
}
