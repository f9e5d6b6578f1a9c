/*
 * Lets callers query open state, switch status, and set or read animation duration.
 */
namespace UITween
{
    public interface IAniamtionPartProxy
    {
        bool IsObjectOpened();
        void ChangeStatus();
        void SetAniamtioDuration(float duration);
        float GetAnimationDuration();
    }
}
