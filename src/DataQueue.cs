/*
 * Holds camera, lighting, clip-plane and matrix state plus update flags, angles and a time value
 * as public mutable fields, with no methods.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public class DataQueue
{
    public int status = 0;
    public Vector3 eyePos;
    public Vector3 eyePosAdjust;
    public Vector3 lookAt;
    public Vector3 up;
    public Vector3 lookStep;
    public Vector4 lightPos;
    public Vector4 lightDir;
    public Vector4 ambientDisplacement;
    public Vector4 ambientLight;
    public Vector4 diffuseLight;
    public Plane nearPlane;
    public Plane rightPlane;
    public Plane leftPlane;
    public Matrix world;
    public Matrix view;
    public Matrix projection;
    public Matrix textureProj;
    public Matrix reflection;
    public Matrix lightView;
    public Matrix lightProj;
    /// <summary>
    /// Numbered light matrices sit beside lightView and lightProj; this class does not link them.
    /// </summary>
    public Matrix lightView0;
    public Matrix lightView1;
    public Matrix lightProj0;
    public Matrix lightProj1;
    public Matrix mapMatrix;
    public Matrix markerMatrix;
    /// <summary>
    /// All three flags start false; nothing here sets or clears them.
    /// </summary>
    public bool terrainUpdate = false;
    public bool treeUpdate = false;
    public bool grassUpdate = false;
    public float yaw = 0;
    public float pitch = 0;
    public float gameTime = 0;
}
