/*
 * Sorts the subdirectories of a working folder by name suffix into content that is ready,
 * disabled, marked for deletion or waiting to replace a ready copy. ScanForDirectories rebuilds
 * these sets and compares them with seen_dirs, kept across calls, to report which ready
 * directories are new, gone or need their index reloaded. ScanForUpdates and DoUpdates swap in
 * ".update" directories, and DoDeletion removes the suffix variants of each directory flagged with
 * ".delete". Paths are full paths as returned by Directory.GetDirectories, and variants are
 * rebuilt by appending suffixes to the base path.
 */
using System;
using System.IO;
using UnityEngine;
using System.Collections.Generic;

namespace ScriptLib {
	public class DLCDirectoryManager {
		public HashSet<string>   new_dirs = new HashSet<string>();
		public HashSet<string>  gone_dirs = new HashSet<string>();
		public HashSet<string> disabled_dirs = new HashSet<string>();
		public HashSet<string> delete_dirs   = new HashSet<string>();
		public HashSet<string> update_dirs  = new HashSet<string>();
		public HashSet<string>   load_dirs  = new HashSet<string>();
		/// <summary>
		/// Maps each ready directory to the last write time of its index file that was already
		/// reported through load_dirs.
		/// </summary>
		public Dictionary<string, DateTime> seen_dirs = new Dictionary<string, DateTime>();

		public string workingPath;
		public string extReady     = ".ready";
		public string extDisable   = ".disable";
		public string extDelete    = ".delete";
		public string extUpdate    = ".update";
		public string extPartial   = ".part";
		public string indexFilename = "index.xml";
		
		public DLCDirectoryManager( string workingPath ) {
			this.workingPath = workingPath;
		}
		public string GetIndexFilename( string dir ) {
			return dir + Path.DirectorySeparatorChar + indexFilename;
		}
		public void ScanForDirectories() {
			HashSet<string> curr_dirs = new HashSet<string>();

			  new_dirs = new HashSet<string>();
			 gone_dirs = new HashSet<string>();
			 disabled_dirs = new HashSet<string>();
			 delete_dirs   = new HashSet<string>();
			 load_dirs = new HashSet<string>();

			string[] all_dirs = Directory.GetDirectories( workingPath );
			foreach( var read_only_dir in all_dirs ) {
				// A "name.disable" directory disables "name.ready", so the ready path is stored
				// here for the second pass to skip.
				if( read_only_dir.ToLower().EndsWith( extDisable ) ) {
					string r = read_only_dir.Remove( read_only_dir.Length - extDisable.Length ) + extReady;
					disabled_dirs.Add( r );
				}
				// A "name.delete" directory stores the bare "name", which keeps "name.ready" from
				// being picked up.
				if( read_only_dir.ToLower().EndsWith( extDelete ) ) {
					string r = read_only_dir.Remove( read_only_dir.Length - extDelete.Length );
					delete_dirs.Add( r );
				}
			}
			foreach( var candidate_dir in all_dirs ) {
				if( disabled_dirs.Contains( candidate_dir ) == false ) {
					if( candidate_dir.ToLower().EndsWith( extReady ) ) {
						string r = candidate_dir.Remove( candidate_dir.Length - extReady.Length );
						// A ready directory counts only if it also has an index file.
						if( !delete_dirs.Contains( r ) && File.Exists( GetIndexFilename(candidate_dir) ) ) {
							curr_dirs.Add(candidate_dir);
						}
					}
				}
			}
			// Look for dirs which are gone
			foreach( var seen in seen_dirs ) {
				if( !curr_dirs.Contains( seen.Key ) ) {
					gone_dirs.Add( seen.Key );
				}
			}
			// A gone folder is reported once; if it comes back it is new again.
			foreach( var gone in gone_dirs ) {
				seen_dirs.Remove( gone );
			}

			// Look for dirs which are new or whose index has changed
			foreach( var curr in curr_dirs ) {
				if( !seen_dirs.ContainsKey( curr ) ) {
					new_dirs.Add( curr );
					// DateTime.MinValue makes the check below treat a new directory's index as
					// changed, so it lands in both new_dirs and load_dirs.
					seen_dirs.Add( curr, DateTime.MinValue );
				}
				DateTime existing_t = File.GetLastWriteTime( curr + Path.DirectorySeparatorChar + indexFilename );
				// Only a newer write time triggers a reload, so an unchanged index is not reported
				// again.
				bool needs_load = seen_dirs[curr] < existing_t;
				if( needs_load ) {
					seen_dirs[curr] = existing_t;
					load_dirs.Add( curr );
				}
			}
		}
		public void ScanForUpdates() {
			string[] all_dirs = Directory.GetDirectories( workingPath );
			update_dirs = new HashSet<string>();
			foreach( var candidate_dir in all_dirs ) {
				if( candidate_dir.ToLower().EndsWith( extUpdate ) ) {
					string r = candidate_dir.Remove( candidate_dir.Length - extUpdate.Length );
					update_dirs.Add( r );
				}
			}
		}
		public void DoUpdates() {
			foreach( var updir in update_dirs ) {
				try {
					// Removes the old ready copy first. A failure, for example when none exists,
					// is ignored so the move still runs.
					Directory.Delete( updir + extReady, true );
				} catch( System.Exception ) {}
				try {
					Directory.Move( updir + extUpdate, updir + extReady );
				} catch( System.Exception e ) {
					Debug.LogException( e );
				}
			}
		}
		public void DoDeletion() {
			foreach( var del in delete_dirs ) {
				try {
					Directory.Delete( del + extReady, true );
				} catch( System.Exception ) {}
				try {
					Directory.Delete( del + extDisable, true );
				} catch( System.Exception ) {}
				try {
					Directory.Delete( del + extUpdate, true );
				} catch( System.Exception ) {}
				try {
					Directory.Delete( del + extPartial, true );
				} catch( System.Exception ) {}
				try {
					// The ".delete" marker stays until every other variant is gone, so a later
					// DoDeletion call retries whatever could not be removed this time.
					if( !Directory.Exists( del + extPartial ) && !Directory.Exists( del + extDisable ) &&
                        !Directory.Exists( del + extReady   ) && !Directory.Exists( del + extUpdate  )) {
						Directory.Delete( del + extDelete, true );
					} else {
						// Can't do it now, but try again another time
					}
				} catch( System.Exception ) {}
			}
		}
	}
}
