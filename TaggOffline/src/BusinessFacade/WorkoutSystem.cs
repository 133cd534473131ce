/*
 * Forwards each workout request to a new WorkoutExec and returns its DataSet unchanged; nothing is
 * kept between calls, so the methods can be called in any order.
 */
using System.Data;
using System.Windows.Forms;
using TaggOffline.DataAccess;

namespace TaggOffline.BusinessFacade
{
    public class WorkoutSystem
    {
        public DataSet LoadWorkoutInfo()
        {
            WorkoutExec workExec = new WorkoutExec();
            return workExec.LoadWorkoutInfo();
        }

        /// <summary>
        /// The caller's DataSet goes straight to WorkoutExec, which decides what it reads from it.
        /// </summary>
        public DataSet GetSongElements(DataSet dsWorkout)
        {
            WorkoutExec workExec = new WorkoutExec();
            return workExec.GetSongElements(dsWorkout);
        }

        public DataSet GetVocalElements(DataSet dsWorkout)
        {
            WorkoutExec workExec = new WorkoutExec();
            return workExec.GetVocalElements(dsWorkout);
        }
    }
}
