// Stand-in for UnityEngine.Animator (the engine is not available here): there are no animation clips or
// controllers here, so its calls change nothing.
namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        public void SetTrigger(string name)
        {
        }

        public void ResetTrigger(string name)
        {
        }

        public void Rebind()
        {
        }

        public void Update(float deltaTime)
        {
        }

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
        }
    }
}
