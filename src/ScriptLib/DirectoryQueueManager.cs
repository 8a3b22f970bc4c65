/*
 * Moves work directories through three folders, temporary, pending and completed, telling them
 * apart by a name suffix, and generates fresh names for new temporaries. Paths are joined by plain
 * concatenation, so the three folder paths need their trailing separator. Names are fixed-length
 * base-36 counters using 0-9 then a-z; GenerateTemporaryName takes the largest existing name or
 * the last one issued and increments it. Move and delete failures are logged with
 * Debug.LogException and not rethrown, so later steps of the same call still run.
 */
using System;
using System.Collections.Generic;

// Filesystem structures and interfaces
using System.IO;


namespace ScriptLib
{
	public class DirectoryQueueManager
	{
		public string temporaryPath;
		public string pendingPath;
		public string completedPath;
		/// <summary>
		/// Last name returned by GenerateTemporaryName, without path or suffix; it keeps names
		/// rising after earlier temporaries are moved or deleted.
		/// </summary>
		public string lastTempName;

		public string temporarySuffix = ".t";
		public string pendingSuffix = ".p";
		public string completedSuffix = ".c";

		public int tempNameLength = 8;

		/// <summary>
		/// Lists subdirectories, not files, whose full path ends with suffix.
		/// </summary>
		static List<string> GetFileList ( string path, string suffix )
		{
			List<String> list = new List<String>();

			string[] dirs = Directory.GetDirectories( path );

			foreach ( string dir in dirs )
			{
				if ( dir.EndsWith( suffix ) )
				{
					list.Add( dir );
				}
			}

			return list;
		}

		public List<string> GetTemporaryList ()
		{
			return GetFileList( temporaryPath, temporarySuffix );
		}

		public List<string> GetPendingList ()
		{
			return GetFileList( pendingPath, pendingSuffix );
		}

		public List<string> GetCompletedList ()
		{
			return GetFileList( completedPath, completedSuffix );
		}

		public string PendingToTemporaryName ( string dir_name )
		{
			// Keeps the base name and swaps folder and suffix: a path ending in 0000000a.p becomes
			// temporaryPath + "0000000a.t".
			return temporaryPath + RemoveSuffix( Path.GetFileName( dir_name ), pendingSuffix ) + temporarySuffix;
		}

		public string PendingToCompletedName ( string dir_name )
		{
			return completedPath + RemoveSuffix( Path.GetFileName( dir_name ), pendingSuffix ) + completedSuffix;
		}

		public string TemporaryToPendingName ( string dir_name )
		{
			return pendingPath + RemoveSuffix( Path.GetFileName( dir_name ), temporarySuffix ) + pendingSuffix;
		}

		public string TemporaryToCompletedName ( string dir_name )
		{
			return completedPath + RemoveSuffix( Path.GetFileName( dir_name ), temporarySuffix ) + completedSuffix;
		}

		public bool IsPendingCompleted ( string pending_dir_name )
		{
			var completed_list = GetCompletedList();
			string pcd = PendingToCompletedName( pending_dir_name );

			// Exact string match, so completedPath must be spelled the same way as the paths
			// Directory.GetDirectories returns for it.
			foreach ( var i in completed_list )
			{
				if ( i == pcd )
				{
					return true;
				}
			}

			return false;
		}

		public void MoveTemporaryToCompleted ( string dir_name, bool delete_pending, bool delete_completed = false )
		{
			string dst_name = TemporaryToCompletedName( dir_name );

			try
			{
				Directory.Move( dir_name, dst_name );
			}
			catch ( System.Exception e )
			{
				UnityEngine.Debug.LogException( e );
			}

			// The pending directory with this temporary's base name is removed even if the move
			// failed.
			if ( delete_pending )
			{
				try
				{
					Directory.Delete( TemporaryToPendingName( dir_name ), true );
				}
				catch ( System.Exception e )
				{
					UnityEngine.Debug.LogException( e );
				}
			}

			if ( delete_completed )
			{
				try
				{
					Directory.Delete( dst_name, true );
				}
				catch ( System.Exception e )
				{
					UnityEngine.Debug.LogException( e );
				}
			}
		}

		public void MovePendingToCompleted ( string dir_name, bool delete_completed = false )
		{
			string dst_name = PendingToCompletedName( dir_name );

			try
			{
				Directory.Move( dir_name, dst_name );
			}
			catch ( System.Exception e )
			{
				UnityEngine.Debug.LogException( e );
			}

			if ( delete_completed )
			{
				try
				{
					Directory.Delete( dst_name, true );
				}
				catch ( System.Exception e )
				{
					UnityEngine.Debug.LogException( e );
				}
			}
		}

		/// <summary>
		/// Takes the first len characters, pads short input with '0' and lowercases A-Z. It then
		/// adds one from the last character leftward: 0-8 step up, 9 becomes a, a-y step up, and z
		/// or any other character becomes 0 and carries. For example, "000z" becomes "0010", and an
		/// all-z name wraps to all zeros.
		/// </summary>
		public static string IncrementName ( string in_name, int len )
		{
			char[] name = new char[ len ];

			for ( int i = 0; i < len; i++ )
			{
				if ( in_name == null || i >= in_name.Length )
				{
					name[ i ] = '0';
				}
				else
				{
					name[ i ] = in_name[ i ];
				}

				if ( name[ i ] >= 'A' && name[ i ] <= 'Z' )
				{
					name[ i ] = (char) ( name[ i ] - 'A' + 'a' );
				}
			}

			bool carry = true;
			int k = len;

			while ( k-- > 0 )
			{
				if ( name[ k ] >= '0' && name[ k ] <= '8' )
				{
					if ( carry )
					{
						name[ k ] = (char) ( name[ k ] + 1 );
					}

					carry = false;
				}
				else if ( name[ k ] == '9' )
				{
					if ( carry )
					{
						name[ k ] = 'a';
					}

					carry = false;
				}
				else if ( name[ k ] >= 'a' && name[ k ] <= 'y' )
				{
					if ( carry )
					{
						name[ k ] = (char) ( name[ k ] + 1 );
					}

					carry = false;
				}
				else if ( carry )
				{
					name[ k ] = '0';
					carry = true;
				}
			}

			return new string( name );
		}

		public static string RemoveSuffix ( string name, string suffix )
		{
			if ( suffix == null )
			{
				return name;
			}

			if ( name.EndsWith( suffix ) )
			{
				return name.Substring( 0, name.Length - suffix.Length );
			}

			return name;
		}

		/// <summary>
		/// Compares by character code, and a prefix sorts first; null sorts before any string.
		/// Because '9' is below 'a' in code order, equal-length names from IncrementName compare in
		/// counter order.
		/// </summary>
		public static bool StringLessThan ( string left, string right )
		{
			if ( left == null )
			{
				return right != null;
			}

			for ( var i = 0; i < left.Length && i < right.Length; i++ )
			{
				if ( left[ i ] < right[ i ] )
				{
					return true;
				}

				if ( left[ i ] > right[ i ] )
				{
					return false;
				}
			}

			return left.Length < right.Length;
		}

		public static string GenerateName ( List<string> list, string suffix, int len, string initialName = "" )
		{
			string unsuffixed_name = initialName;

			foreach ( var i in list )
			{
				string j = RemoveSuffix( Path.GetFileName( i ), suffix );

				// Keeps the greatest base name seen, starting from initialName: an existing
				// 00000009.t with initialName 00000005 yields 0000000a.
				if ( StringLessThan( unsuffixed_name, j ) )
				{
					unsuffixed_name = j;
				}
			}

			return IncrementName( unsuffixed_name, len );
		}

		public string GenerateTemporaryName ()
		{
			var l = GetTemporaryList();

			// Only the path is built here; the directory is not created.
			string ret = GenerateName( l, temporarySuffix, tempNameLength, lastTempName );

			lastTempName = ret;
			return temporaryPath + ret + temporarySuffix;
		}

		public void CleanTemporaries ()
		{
			var l = GetTemporaryList();

			foreach ( var i in l )
			{
				try
				{
					Directory.Delete( i, true );
				}
				catch ( System.Exception e )
				{
					UnityEngine.Debug.LogException( e );
				}
			}
		}

		public void CleanProcessed ()
		{
			var l = GetPendingList();

			foreach ( var i in l )
			{
				// Pending directories without a completed twin are left in place.
				if ( IsPendingCompleted( i ) )
				{
					try
					{
						Directory.Delete( i, true );
					}
					catch ( System.Exception e )
					{
						UnityEngine.Debug.LogException( e );
					}
				}
			}
		}
	}
}
