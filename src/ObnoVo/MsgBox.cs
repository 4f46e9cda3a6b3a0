/*
 * Declares message box types; only Skill_LevelUp, valued 2, exists.
 */
namespace ObnoVo
{
    public class MsgBox
    {
        public enum emType
        {
            Skill_LevelUp = 2,
        }
    }
}
