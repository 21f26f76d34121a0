/*
 * Holds a stage's data id and state for saving; Location rebuilds each stage after the first by
 * this id.
 */
using Microsoft.Xna.Framework;

namespace PrineFen
{
    public class StageSavedata
    {
        public int stageId;
        public StageState state;
        public StageSavedata()
        {
        }
        public StageSavedata(Stage stage)
        {
            this.stageId = stage.data.id;
            this.state = stage.state;
        }
    }
}
