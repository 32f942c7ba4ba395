using System;
using System.Collections.Generic;

/// <summary>
/// Holds the teams at one table and whose turn it is. TeamTurnIndex is -1 until the first NextTeam
/// call, so CurrentTeam returns null before play starts.
/// </summary>
public class GameDescriptor
{
    public GameDescriptor()
    {
        TeamTurnIndex = -1;
        Teams = new List<Team>();
    }

    public int TeamTurnIndex { get; set; }
    public List<Team> Teams { get; set; }

    /// <summary>
    /// Returns null while TeamTurnIndex is -1 or there are no teams, or when an index is left past
    /// the end after RemoveTeam.
    /// </summary>
    public Team CurrentTeam()
    {
        Team t = null;
        if (TeamTurnIndex > -1 && Teams != null && Teams.Count > 0 && TeamTurnIndex < Teams.Count)
        {
            t = Teams[TeamTurnIndex];
        }
        return t;
    }

    /// <summary>
    /// Advances to the next team and wraps to index 0 after the last. From -1 the first call
    /// selects index 0. With three teams the index runs 0, 1, 2, 0.
    /// </summary>
    public Team NextTeam()
    {
        Team t = null;
        if (Teams != null && Teams.Count > 0)
        {
            if (TeamTurnIndex+1 < Teams.Count)
            {
                TeamTurnIndex++;
            }
            else
            {
                TeamTurnIndex = 0;
            }
            t = Teams[TeamTurnIndex];
        }
        return t;
    }

    /// <summary>
    /// Returns the new team count, or -1 when Teams has been set to null. Duplicates are allowed,
    /// and TeamTurnIndex is not changed.
    /// </summary>
    public int AddTeam(Team teamtobeAdded)
    {
        int TeamCount = -1;
        if (Teams != null)
        {
            Teams.Add(teamtobeAdded);
            TeamCount = Teams.Count;
        }
        return TeamCount;
    }

    /// <summary>
    /// Removes only the first matching team. TeamTurnIndex is not adjusted, so removing an earlier
    /// team shifts whose turn it is, and removing the last team can leave the index out of range.
    /// </summary>
    public int RemoveTeam(Team teamtobeRemoved)
    {
        int TeamCount = -1;
        if (Teams != null)
        {
            Teams.Remove(teamtobeRemoved);
            TeamCount = Teams.Count;
        }
        return TeamCount;
    }

    /// <summary>
    /// A team's roster in turn order. CurrentPlayerIndex follows the same -1 convention as
    /// GameDescriptor.TeamTurnIndex.
    /// </summary>
    public class Team
    {
        public Team(string teamName)
        {
            TeamName = teamName;
            CurrentPlayerIndex = -1;
            teammates = new List<string>();
        }
        public string TeamName { get; set; }
        public List<string> teammates { get; set; }
        public int CurrentPlayerIndex { get; set; }

        /// <summary>
        /// Returns the currently active player, or null if the Team.CurrentPlayerIndex is invalid
        /// </summary>
        /// <returns>Surreal Username of the player</returns>
        public string CurrentTurn()
        {
            string CurrentPlayer = null;
            if (CurrentPlayerIndex > -1 && teammates != null && teammates.Count > 0 && CurrentPlayerIndex < teammates.Count)
            {
                CurrentPlayer = teammates[CurrentPlayerIndex];
            }
            return CurrentPlayer;
        }

        /// <summary>
        /// This will move to the next player, or if we are at the end of the team then it will wrap to the first in line.
        /// </summary>
        public string NextTurn()
        {
            string CurrentPlayer = null;
            if (teammates != null && teammates.Count > 0)
            {
                if (CurrentPlayerIndex + 1 < teammates.Count)
                {
                    CurrentPlayerIndex++;
                }
                else
                {
                    CurrentPlayerIndex = 0;
                }
                CurrentPlayer = teammates[CurrentPlayerIndex];
            }
            return CurrentPlayer;
        }

        /// <summary>
        /// Pass in the surreal username of the player to add to this current team.
        /// </summary>
        /// <returns>Number of players now on the team.</returns>
        public int AddPlayer(string playername)
        {
            int NumberOfPlayers = -1;
            if (teammates != null)
            {
                teammates.Add(playername);
                NumberOfPlayers = teammates.Count;
            }

            return NumberOfPlayers;
        }

        /// <summary>
        /// Send the surreal username of the player to remove from the list of team members.
        /// </summary>
        /// <returns>Number of players left on the team.</returns>
        public int RemovePlayer(string playername)
        {
            int NumberOfPlayers = -1;
            if (teammates != null)
            {
                teammates.Remove(playername);
                NumberOfPlayers = teammates.Count;
            }

            return NumberOfPlayers;
        }

    }
}
