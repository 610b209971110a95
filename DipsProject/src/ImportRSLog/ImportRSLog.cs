/*
 * Static helpers that read a JSON file as a top-level array and convert each element's "project"
 * and "boreholes" sections into RSLogProject and RSLogTestHole objects. The null-conditional
 * access makes a missing section yield null instead of throwing.
 */
using Newtonsoft.Json.Linq;

using System.Collections.Generic;
using System.Linq;


namespace DipsProject.ImportRSLog {
    public class ImportRSLog {
        public static JArray ReadJSONParseTokenArray ( string filename ) {
            return JArray.Parse( System.IO.File.ReadAllText( filename ) );
        }

        public static JToken GetProjectSection ( JToken token ) => token?[ "project" ];

        public static RSLogProject ParseProjectFromProjectToken ( JToken projectToken ) => projectToken?.ToObject<RSLogProject>();

        /// <summary>
        /// Returns the first element whose project.id equals projectID, or null when nothing
        /// matches; Equals treats two nulls as equal.
        /// </summary>
        public static JToken GetParentTokenFromProjectID ( JArray parentTokens, string projectID ) => parentTokens.FirstOrDefault( token => {
            return Equals( GetProjectSection( token )?[ "id" ]?.Value<string>(), projectID );
        } );

        public static List<RSLogTestHole> ParseTestHoleList ( JToken token ) => token?[ "boreholes" ]?.ToObject<List<RSLogTestHole>>();
    }
}
