using System;
using System.Collections.Specialized;
using System.Text.RegularExpressions;

namespace CyneBex {
	/// <summary>
	/// Maps -, -- or / prefixed switches to values. The first value given for a name wins, and
	/// later ones are dropped.
	/// </summary>
	public class CommandLineParser { 

		/// <summary>
		/// Contains the parameters that were parsed out of the command line
		/// </summary>
		private StringDictionary Parameters; 

		/// <summary>
		/// Get the value given for an argument, null if not exists
		/// </summary>
		public string this [ string Param ] { 
			get{
				// StringDictionary ignores case in keys, and an unknown name gives null.
				return( Parameters[Param] ); 
			}
		} 

		/// <summary>
		/// Parses the given command line arguments.
		/// </summary>
		public CommandLineParser   ( string[] Args ){ 
			Parameters = new StringDictionary(); 

			// Splits off a leading -, -- or / and, after such a switch, the first = or :. At most 3
			// parts are kept, so "/p:a:b" gives "", "p", "a:b", and a value such as "C:\x" stays
			// whole.
			Regex Spliter  = new Regex(@"^-{1,2}|^/|(?<=^(?:-{1,2}|/)[^=:]*)[=:]", 
				RegexOptions.IgnoreCase|RegexOptions.Compiled); 

			// Strips one optional quote at each end, so 'x' becomes x. The two quotes need not
			// match.
			Regex Remover = new Regex(@"^['""]?(.*?)['""]?$", 
				RegexOptions.IgnoreCase|RegexOptions.Compiled); 

			string Parameter = null; 
			string[] Parts; 

			// Valid parameters forms: 
			// {-,/,--}param{ ,=,:}((",')value(",')) 
			// Examples: 
			// -param1 value1 --param2 /param3:"Test-:-work" 
			//   /param4=happy -param5 '--=nice=--' 
			foreach( string Txt in Args ){ 
				// Look for new parameters (-,/ or --) and a 
				// possible enclosed value (=,:) 
				Parts = Spliter.Split(Txt, 3); 

				// 1 part is a bare value, 2 is a switch alone, and 3 is a switch with an attached
				// value.
				switch(Parts.Length){
					// Found a value (for the last parameter 
					// found (space separator)) 
					case 1: 
						if ( Parameter != null ) {
							// A value only fills a switch that has not already been set.
							if(!Parameters.ContainsKey(Parameter) ) {
								Parts[0] =
									Remover.Replace(Parts[0], "$1"); 
								
								Parameters.Add( Parameter, Parts[0] ); 
							} 
		
							Parameter=null; 
						} 
						// else Error: no parameter waiting for a value (skip) 
						continue; 
					// Found just a parameter 
					case 2: 
							// The last parameter is still waiting. With no value, set it to true. 
						if (Parameter != null) { 
							if (!Parameters.ContainsKey(Parameter)) {
								// A switch followed directly by another switch gets the value
								// "true".
								Parameters.Add( Parameter, "true" ); 
							}
						}
						Parameter=Parts[1]; 
						continue;  
					// Parameter with enclosed value 
					case 3: 
						// The last parameter is still waiting. With no value, set it to true. 
						if (Parameter != null) { 
							if (!Parameters.ContainsKey(Parameter)) {
								Parameters.Add( Parameter, "true" ); 
							}
						} 
						Parameter=Parts[1]; 
						// Remove possible enclosing characters (",') 
						if(!Parameters.ContainsKey(Parameter)) {
							Parts[2] = Remover.Replace(Parts[2], "$1"); 
							Parameters.Add( Parameter, Parts[2] ); 
						} 
		
						Parameter=null;
						continue;
				}
			} 
			// In case a parameter is still waiting 
			if(Parameter != null) {
				// A switch at the end of Args also gets the value "true".
				if (!Parameters.ContainsKey(Parameter)) {
					Parameters.Add( Parameter, "true" ); 
				}
			}
		}
	} 
}
