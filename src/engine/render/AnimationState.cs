/*
 * Groups an animation clip with its name, flag bits, move speed and blend time; the constructor
 * sets all five fields from its arguments.
 */
using SkinnedModel;

namespace fenvoTo.engine.render
{
    public struct AnimationState
    {
        public string name;
        public uint flags;
        public float moveSpeed;
        public float blendTime;
        public AnimationClip clip;
        public AnimationState(string n, uint f,
        float s, float bt, AnimationClip ac)
        {
            name = n;
            flags = f;
            moveSpeed = s;
            blendTime = bt;
            clip = ac;
        }
    }

}
