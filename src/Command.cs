/*
 * Parses a query-style string into a command name and a key/value map, and answers whether it asks
 * to play a clip or a branch. The static factories build the same shape without parsing.
 */
using System.Collections.Generic;

public class Command
{
	public string command;
	public Dictionary <string, string> parameters = new Dictionary<string, string>();
	public Command () { }
    public Command(string strCommand) {

        // Only the text before the first '?' and the segment after it are used.
        // "play?clip=42&save_branch" gives command "play", clip "42" and save_branch "".
        string[] splitCommand = strCommand.Split('?');
        command = splitCommand[0];
        if (splitCommand.Length < 2) {
            return;
        }
        string[] parameterArray = splitCommand[1].Split('&');
        foreach(string val in parameterArray) {
            string[] splitVal = val.Split('=');
            // A pair without '=' maps to "". Text after a second '=' is dropped, a repeated key
            // keeps its last value, and nothing is URL-decoded.
            parameters[splitVal[0]] = splitVal.Length > 1 ? splitVal[1] : "";
        }
    }

    public bool IsPlayClip {
        get {
            return command == "play" && parameters.ContainsKey("clip");
        }
    }

    public bool IsPlayBranch {
        get {
            return command == "play" && parameters.ContainsKey("branch");
        }
    }

    public bool ShouldSaveBranch {
        get {
            return command == "play" && parameters.ContainsKey("save_branch");
        }
    }

    public string ClipID {
        get {
            // The indexer throws KeyNotFoundException when the key is absent, so check IsPlayClip
            // (or IsPlayBranch for BranchID) first.
            return parameters["clip"];
        }
    }

    public string BranchID {
        get {
            return parameters["branch"];
        }
    }


    public static Command CreatePlayClipCommand(string clipID) {
        return new Command { command = "play", parameters = { { "clip", clipID } } };
    }
    public static Command CreatePlayBranchCommand(string branchID) {
        return new Command { command = "play", parameters = { { "branch", branchID } } };
    }
}
