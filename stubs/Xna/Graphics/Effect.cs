// Stands in for XNA 3.1: Microsoft.Xna.Framework.Graphics.Effect, BasicEffect, EffectPool, EffectParameter(Collection), EffectTechnique(Collection) and EffectPass(Collection).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// An effect with no shader behind it. Parameters[name] and Techniques[name] give an object for
    /// any name, made on first use and kept; values set on parameters are kept.
    /// </summary>
    public class Effect
    {
        private readonly EffectParameterCollection m_Parameters = new EffectParameterCollection();
        private readonly EffectTechniqueCollection m_Techniques = new EffectTechniqueCollection();
        private EffectTechnique m_CurrentTechnique;

        internal Effect(GraphicsDevice device)
        {
            // A technique made here and kept out of Techniques, where XNA starts CurrentTechnique
            // at one of the effect's own techniques.
            m_CurrentTechnique = new EffectTechnique("");
        }

        public EffectParameterCollection Parameters
        {
            get { return m_Parameters; }
        }

        public EffectTechniqueCollection Techniques
        {
            get { return m_Techniques; }
        }

        public EffectTechnique CurrentTechnique
        {
            get { return m_CurrentTechnique; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                m_CurrentTechnique = value;
            }
        }

        public void Begin()
        {
        }

        public void End()
        {
        }

        public void CommitChanges()
        {
        }
    }

    public class EffectPool
    {
        public EffectPool()
        {
        }
    }

    public class BasicEffect : Effect
    {
        public BasicEffect(GraphicsDevice device, EffectPool effectPool)
            : base(device)
        {
            World = Matrix.Identity;
            View = Matrix.Identity;
            Projection = Matrix.Identity;
        }

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }

        /// <summary>
        /// Does nothing here; in XNA it turns on the effect's preset lights.
        /// </summary>
        public void EnableDefaultLighting()
        {
        }
    }

    /// <summary>A named parameter; SetValue keeps the last value given (arrays are copied).</summary>
    public class EffectParameter
    {
        private readonly object m_Lock = new object();
        private object m_Value;

        internal EffectParameter(string name)
        {
            Name = name;
        }

        internal string Name { get; private set; }

        internal object Value
        {
            get { lock (m_Lock) { return m_Value; } }
        }

        /// <summary>
        /// Any value is kept for any parameter; XNA throws when the value's type does not fit the
        /// parameter.
        /// </summary>
        private void Keep(object value)
        {
            lock (m_Lock)
            {
                m_Value = value;
            }
        }

        public void SetValue(int value)
        {
            Keep(value);
        }

        public void SetValue(float value)
        {
            Keep(value);
        }

        public void SetValue(Vector2 value)
        {
            Keep(value);
        }

        public void SetValue(Vector3 value)
        {
            Keep(value);
        }

        public void SetValue(Vector4 value)
        {
            Keep(value);
        }

        public void SetValue(Matrix value)
        {
            Keep(value);
        }

        public void SetValue(Matrix[] value)
        {
            Keep(value == null ? null : (Matrix[])value.Clone());
        }

        public void SetValue(Texture value)
        {
            Keep(value);
        }
    }

    public class EffectParameterCollection
    {
        private readonly Dictionary<string, EffectParameter> m_Parameters = new Dictionary<string, EffectParameter>();

        internal EffectParameterCollection()
        {
        }

        public EffectParameter this[string name]
        {
            get
            {
                if (name == null)
                    throw new ArgumentNullException("name");
                lock (m_Parameters)
                {
                    EffectParameter parameter;
                    // A name never seen makes and keeps a new parameter, where XNA gives null.
                    if (!m_Parameters.TryGetValue(name, out parameter))
                    {
                        parameter = new EffectParameter(name);
                        m_Parameters.Add(name, parameter);
                    }
                    return parameter;
                }
            }
        }
    }

    public class EffectTechnique
    {
        private readonly EffectPassCollection m_Passes;

        internal EffectTechnique(string name)
        {
            Name = name;
            // One pass for every technique, rather than the passes the effect's shader defines.
            m_Passes = new EffectPassCollection(new EffectPass(name + "P0"));
        }

        internal string Name { get; private set; }

        public EffectPassCollection Passes
        {
            get { return m_Passes; }
        }
    }

    public class EffectTechniqueCollection
    {
        private readonly Dictionary<string, EffectTechnique> m_Techniques = new Dictionary<string, EffectTechnique>();

        internal EffectTechniqueCollection()
        {
        }

        public EffectTechnique this[string name]
        {
            get
            {
                if (name == null)
                    throw new ArgumentNullException("name");
                lock (m_Techniques)
                {
                    EffectTechnique technique;
                    // Likewise an unknown technique name makes one here instead of giving null.
                    if (!m_Techniques.TryGetValue(name, out technique))
                    {
                        technique = new EffectTechnique(name);
                        m_Techniques.Add(name, technique);
                    }
                    return technique;
                }
            }
        }
    }

    public class EffectPass
    {
        internal EffectPass(string name)
        {
            Name = name;
        }

        internal string Name { get; private set; }

        public void Begin()
        {
        }

        public void End()
        {
        }
    }

    /// <summary>The passes of a technique: one pass each.</summary>
    public class EffectPassCollection : IEnumerable<EffectPass>
    {
        private readonly EffectPass[] m_Passes;

        internal EffectPassCollection(params EffectPass[] passes)
        {
            m_Passes = passes;
        }

        public IEnumerator<EffectPass> GetEnumerator()
        {
            return ((IEnumerable<EffectPass>)m_Passes).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
