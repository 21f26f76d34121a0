/*
 * Four stage states; Undiscovered is declared last, so its value is 3.
 */
using Microsoft.Xna.Framework;


namespace PrineFen
{
    public enum StageState
    {
        Inactive,
        Active,
        Completed,
        Undiscovered
    }
}
