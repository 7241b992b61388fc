/*
 * Holds a team-login flag and a team site name.
 */
namespace PellaTra
{
    public class TeamData
    {
        public TeamData() : base()
        {
        }
        public bool IsTeamLogin { get; set; }
        public string TeamSiteName { get; set; }
    }
}
