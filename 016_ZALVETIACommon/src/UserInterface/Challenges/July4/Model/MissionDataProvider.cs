using ZALVETIA.Common.Model.Challenges;

namespace ZALVETIA.Common.UserInterface.Challenges.July4.Model
{
    /// <summary>
    /// Hands out the stars of the July 4th popup's flag mission one by one: a star for each unit
    /// of its goal, the first ones (as many as the mission's progress) completed.
    /// </summary>
    public class MissionDataProvider
    {
        private readonly ChallengeMission _mission;
        private int _nextStar;

        public MissionDataProvider(ChallengeMission mission)
        {
            _mission = mission;
        }

        public Star GetNextStar()
        {
            return new Star(_nextStar++ < _mission.Progress);
        }

        public class Star
        {
            public bool Completed { get; }

            public Star(bool completed)
            {
                Completed = completed;
            }
        }
    }
}
