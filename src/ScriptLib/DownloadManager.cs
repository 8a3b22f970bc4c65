/*
 * Downloads HTTP and HTTPS URLs to a temporary file on worker threads, then moves the finished
 * file to its destination. It keeps a static list of downloads and writes it to a tracking file in
 * the persistent data folder. Init loads that file once, restarts unfinished downloads that carry
 * a ticket and deletes the files of ticket-less ones. StartDownload rejects duplicate destination
 * or temporary paths, registers the download, saves tracking and calls LaunchThread; a resumed
 * transfer appends to the partial file using an HTTP range request. Workers report through the
 * Download fields and stop once cancel is set.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System;
using System.IO;

namespace ScriptLib {
	/// <summary>
	/// Downloading of HTTP/HTTPS URIs.
	/// It keeps track of downloads so they can be resumed if interrupted, internet failure, etc.
	/// Call Init if you want the downloads to be setup before you ask if they are finished or call
	/// their data
	/// </summary>
	public class DownloadManager : MonoBehaviour {

		/// <summary>
		/// Holds one transfer's state, which the caller reads and its worker thread writes.
		/// </summary>
		public class Download {
			public STATUS status;
			public string message;
			public string ticket;
			public long received;
			/// <summary>
			/// -1 means the total length is not known.
			/// </summary>
			public long size = -1;
			public string URL;
			public string destination_filename;
			public string temporary_filename;
			public DateTime last_modified;
			/// <summary>
			/// Marked volatile because these flags are written on one thread and read on another.
			/// </summary>
			public volatile bool last_modified_valid;
			public volatile bool cancel;
			public Thread download_thread;
			public WebHeaderCollection web_header_collection;

			public enum STATUS {
				STARTING, CONNECTING, INPROGRESS, COPYING, COMPLETED, ERROR
			}
			/// <summary>
			/// STARTING, CONNECTING, INPROGRESS and COPYING all count as active.
			/// </summary>
			public bool IsActive() {
				return status != STATUS.ERROR && status != STATUS.COMPLETED;
			}
			/// <summary>
			/// Returns 0..100. For example, 2500 of 10000 bytes gives 25, and an unknown size gives
			/// 0.
			/// </summary>
			public float Percent() {
				if( size > 0 ) {
					return Mathf.Clamp01( (float)received / (float)size )*100f;
				} else {
					return 0;
				}
			}
		}
		static List<Download> downloads = new List<Download>();
		static bool initialized = false;
		/// <summary>
		/// Guards additions to and removals from the shared download list, and the saving of it.
		/// </summary>
		static Mutex download_list_mutex = new Mutex();
		static string tracking_directory;

		/// <summary>
		/// Tracking is written to this file first and then moved over tracker_filename.
		/// </summary>
		static string tracker_filename_temp = "downloadmanager.tmptrk";
		static string tracker_filename = "downloadmanager.trk";

		public static int GetActiveDownloadCount() {
			int count = 0;
			foreach( var download in downloads ) {
				if( download.IsActive() ) {
					count++;
				}
			}
			return count;
		}

		static List<Download> LoadTrackingData() {
			// Init sets tracking_directory with a trailing separator, so plain concatenation forms
			// the path.
			string tmp_file = tracking_directory + tracker_filename_temp;
			string trk_file = tracking_directory + tracker_filename;

			List<Download> list = new List<Download>();

			FileStream infile = null;
			// The main file is preferred; the temporary one is read only when the main file is
			// missing.
			if( File.Exists( trk_file ) ) {
				infile = File.OpenRead( trk_file );
			} else if( File.Exists( tmp_file ) ) {
				infile = File.OpenRead( tmp_file );
			}

			Debug.Log( "Loading tracking data" );
			try {
				if( infile != null ) {
					StreamReader reader = new StreamReader( infile );
					// Each record is six lines in the order SaveTrackingData writes them, and an
					// incomplete trailing record is dropped.
					while( !reader.EndOfStream ) {
						string label_ticket = reader.ReadLine();
						if( !reader.EndOfStream ) {
							string label_status = reader.ReadLine();
							if( !reader.EndOfStream ) {
								string label_url = reader.ReadLine();
								if( !reader.EndOfStream ) {
									string label_dest_filename = reader.ReadLine();
									if( !reader.EndOfStream ) {
										string label_temp_filename = reader.ReadLine();
										if( !reader.EndOfStream ) {
											string label_date = reader.ReadLine();
											// Every label is seven characters ("ticket=", "
											// url=", "  date=" and so on), so Substring(7) keeps
											// only the value.
											label_date = label_date.Substring( 7 );

											Download d = new Download();
											d.ticket               = label_ticket.Substring( 7 );
											d.status               = (Download.STATUS)int.Parse( label_status.Substring( 7 ) );
											d.URL                  = label_url.Substring( 7 );
											d.destination_filename = label_dest_filename.Substring( 7 );
											d.temporary_filename   = label_temp_filename.Substring( 7 );
											if( label_date.Length > 0 ) {
												// The date is stored as DateTime ticks. An empty
												// value means no Last-Modified time was known.
												d.last_modified = new DateTime( Int64.Parse( label_date ) );
												d.last_modified_valid = true;
											} else {
												d.last_modified_valid = false;
											}
											list.Add( d );
										}
									}
								}
							}
						}
					}
					reader.Close();
				}
				return list;
			} catch( Exception ex ) {
				if( infile != null ) {
					infile.Close();
				}
				Debug.LogError( ex.Message );
			}
			list.Clear();
			return list;
		}
		static void SaveTrackingData() {

			download_list_mutex.WaitOne();
			StreamWriter writer = null;
			try {
				string tmp_file = tracking_directory + tracker_filename_temp;
				string trk_file = tracking_directory + tracker_filename;

				// Makes sure the main file exists so the delete-then-move below always has a file
				// to replace.
				if( !File.Exists( trk_file ) ) {
					File.OpenWrite( trk_file ).Close();
				}
				FileStream outfile = File.OpenWrite( tmp_file );
				writer = new StreamWriter( outfile );
				foreach( var download in downloads ) {
					// A null ticket is written as empty, which Init later treats as a ticket-less
					// download to clean up.
					if( download.ticket != null ) {
						writer.WriteLine( "ticket=" + download.ticket );
					} else {
						writer.WriteLine( "ticket=" );
					}
					writer.WriteLine( "status=" + ( (int)download.status ) );
					writer.WriteLine( "   url=" + download.URL );
					writer.WriteLine( "   dst=" + download.destination_filename );
					writer.WriteLine( "   tmp=" + download.temporary_filename );
					if( download.last_modified_valid ) {
						writer.WriteLine( "  date=" + download.last_modified.Ticks );
					} else {
						writer.WriteLine( "  date=" );
					}
				}
				writer.Close();
				if( File.Exists( trk_file ) ) {
					File.Delete( trk_file );
				}
				// If the run stops between the delete and this move, LoadTrackingData falls back
				// to the temporary file.
				File.Move( tmp_file, trk_file );
				Debug.Log( "Saved tracking info to " + trk_file );
			} catch( Exception ex ) {
				if( writer != null ) {
					writer.Close();
				}
				Debug.LogError( ex.Message );
			}
			download_list_mutex.ReleaseMutex();
		}

		/// <summary>
		/// Only call this once on the main thread, it setups the list of downloads if you haven't
		/// already
		/// </summary>
		public static void Init() {
			if( !initialized ) {
				// Must be set before LoadTrackingData, which builds its paths from it.
				tracking_directory = Application.persistentDataPath + Path.DirectorySeparatorChar;

				//
				// Check that previous downloads are still yet to complete
				//
				List<Download> list = LoadTrackingData();
				foreach( var item in list ) {
					// Only downloads with a ticket can be looked up again, so only they are kept.
					if( item.ticket.Length > 0 ) {
						if( item.status != Download.STATUS.COMPLETED ) {
							//
							// Download was interrupted, restart it
							//
							item.status = Download.STATUS.CONNECTING;
							download_list_mutex.WaitOne();
							downloads.Add( item );
							download_list_mutex.ReleaseMutex();
							Debug.Log( "Restarting " + item.ticket + " : " + item.destination_filename );
							LaunchThread( item );
						} else {
							download_list_mutex.WaitOne();
							downloads.Add( item );
							download_list_mutex.ReleaseMutex();
						}
					} else {
						//
						// Ticket-less download, so just clean up its files
						//
						try {
							if( Directory.Exists( item.destination_filename ) ) {
								Debug.Log( "Cleaning " + item.destination_filename );
								Directory.Delete( item.destination_filename , true );
							}
						} catch( Exception ) {
						}
						try {
							if( File.Exists( item.destination_filename ) ) {
								Debug.Log( "Cleaning " + item.destination_filename );
								File.Delete( item.destination_filename );
							}
						} catch( Exception ) {
						}
						try {
							if( Directory.Exists( item.temporary_filename ) ) {
								Debug.Log( "Cleaning " + item.temporary_filename );
								Directory.Delete( item.temporary_filename , true );
							}
						} catch( Exception ) {
						}
						try {
							if( File.Exists( item.temporary_filename ) ) {
								Debug.Log( "Cleaning " + item.temporary_filename );
								File.Delete( item.temporary_filename );
							}
						} catch( Exception ) {
						}
					}
				}
				// Rewrites the tracking file so the dropped ticket-less entries disappear from it.
				SaveTrackingData();
				initialized = true;
			}
		}
		/// <summary>
		/// Tries to get a download with the given ticket, creates the download if not found
		/// and if create is set
		/// </summary>
		static Download GetDownload( string ticket, bool create ) {
			// Every lookup calls Init first so the list is loaded before it is searched.
			Init();
			foreach( var download in downloads ) {
				if( download.ticket == ticket ) {
					return download;
				}
			}
			// A new entry starts in STARTING, which StartDownload uses to tell a fresh ticket from
			// one already known.
			if( create ) {
				Download d = new Download();
				d.status = Download.STATUS.STARTING;
				d.ticket = ticket;
				d.size = -1;
				d.received = 0;
				d.message = null;
				download_list_mutex.WaitOne();
				downloads.Add( d );
				download_list_mutex.ReleaseMutex();
				return d;
			}
			return null;
		}
		static Download GetDownloadByDestination( string destination ) {
			Init();
			foreach( var download in downloads ) {
				if( download.destination_filename == destination ) {
					return download;
				}
			}
			return null;
		}
		static Download GetDownloadByTemporary( string temporary ) {
			Init();
			foreach( var download in downloads ) {
				if( download.temporary_filename == temporary ) {
					return download;
				}
			}
			return null;
		}
		public static Download GetDownload( string ticket ) {
			return GetDownload( ticket, false );
		}
		public static void Finish( Download download ) {
			Init();
			if( download == null ) {
				return;
			}
			// Sets cancel and blocks until the worker exits before the entry is dropped from the
			// list.
			if( download.download_thread != null ) {
				download.cancel = true;
				download.download_thread.Join();
				download.download_thread = null;
			}
			download_list_mutex.WaitOne();
			downloads.Remove( download );
			download_list_mutex.ReleaseMutex();

			SaveTrackingData();
		}
		public static void Finish( string ticket ) {
			Init();
			foreach( var download in downloads ) {
				if( download.ticket == ticket ) {
					Finish( download );
					return;
				}
			}
		}

		public static void CancelDownload( Download download, bool synchronous=false ) {
			Init();
			download.cancel = true;
			// Without synchronous, the worker may still be running when this returns; it stops
			// after its current read.
			if( synchronous ) {
				if( download.download_thread != null ) {
					download.download_thread.Join();
					download.download_thread = null;
				}
			}
			// Status is forced to ERROR here, and the worker also ends in ERROR when it sees
			// cancel.
			download.status = Download.STATUS.ERROR;
		}
		public static void CancelAll( bool synchronous=false ) {
			Init();
			foreach( Download download in downloads ) {
				CancelDownload( download, synchronous );
			}
		}
		static void DownloadThread( System.Object param ) {
			Download download_in_thread = param as Download;
			// Only these schemes are transferred. A zip URL only logs an error, and any other
			// scheme does nothing, leaving the status at CONNECTING.
			if( download_in_thread.URL.StartsWith( "http://" ) || download_in_thread.URL.StartsWith( "https://" ) ) {
				DownloadThreadHTTP( download_in_thread );
			} else if( download_in_thread.URL.StartsWith( "zip://" ) ) {
				Debug.LogError("Zip plugin not present / enabled, set DOWNLOAD_MANAGER_ZIP_ENABLE" );
			}
		}
		static void DownloadThreadHTTP( Download d ) {
			string filename = d.temporary_filename;

			try {
				Int64 downloaded = 0;
				// Partial data is reused only when a Last-Modified date was recorded to compare
				// against.
				if( d.last_modified_valid && File.Exists( filename ) ) {
					//
					// Have to seek to go to the end to obtain the final file position (length)
					//
					FileStream existing_part = File.Open( filename, FileMode.Append );
					downloaded = existing_part.Position;
					existing_part.Close();
				}

				HttpWebRequest HttpWReq =
					(HttpWebRequest)WebRequest.Create( d.URL );

				if( downloaded > 0 ) {
					// AddRange here takes an int, so a partial file larger than Int32.MaxValue
					// bytes is downloaded again from the start.
					if( downloaded > Int32.MaxValue ) {
						//
						// If you are resuming a download that big you'll have a different problem ..
						//
						downloaded = 0;
					} else {
						HttpWReq.AddRange( (Int32)downloaded );
					}
				}

				HttpWebResponse response = (HttpWebResponse)HttpWReq.GetResponse();
				// If the server copy changed after the partial data was fetched, the partial data
				// is discarded and a full request is made.
				if( downloaded > 0 && d.last_modified_valid && DateTime.Compare( response.LastModified, d.last_modified ) > 0 ) {
					//
					// Download is more recent so start again
					//
					downloaded = 0;
					response.Close();
					HttpWReq.Abort();
					HttpWReq = (HttpWebRequest)WebRequest.Create( d.URL );
					response = (HttpWebResponse)HttpWReq.GetResponse();
				}
				d.last_modified = response.LastModified;
				d.last_modified_valid = true;
				d.web_header_collection = response.Headers;
				// Saves the new Last-Modified date so a later run can resume against it.
				SaveTrackingData();
				// A 206 response continues after the bytes on disk. A 200 response carries the
				// whole file, so writing restarts from zero.
				if( response.StatusCode == HttpStatusCode.PartialContent ) {
					Debug.Log( "Resuming at " + downloaded + " : " + d.destination_filename );
				} else if( response.StatusCode == HttpStatusCode.OK ) {
					downloaded = 0;
				} else {
					d.status = Download.STATUS.ERROR;
					d.message = "Server error (E0003) : " + response.StatusCode.ToString();
					response.Close();
					return;
				}
				Stream st = response.GetResponseStream();
				d.status = Download.STATUS.INPROGRESS;
				// ContentLength covers only the remaining bytes, so the bytes already on disk are
				// added. For example, 1000 on disk and 4000 sent gives a size of 5000, with
				// received starting at 1000.
				d.size = response.ContentLength + downloaded;
				d.received = downloaded;
				byte[] buffer = new byte[ 65536 ];
				FileStream write = null;
				try {
					write = (downloaded!=0) ?
							File.Open( filename, FileMode.Append ) :
							File.Open( filename, FileMode.Create );
					if( downloaded != 0 )
					{
						//
						// Position at the end
						//
						write.Seek(downloaded,SeekOrigin.Begin);
					}
					// Checks cancel between 64 KB reads, so cancellation takes effect once the
					// current read returns.
					while( !d.cancel ) {
						int num_read = st.Read( buffer, 0, buffer.Length );
						if( num_read <= 0 ) {
							break;
						}
						write.Write( buffer, 0, num_read );
						d.received += num_read;
					}
					write.Close();
					//
					// Copy the file across
					//
					if( !d.cancel ) {
						// A size of -1 comes from a fresh download with no Content-Length; in that
						// case any received count is accepted.
						if( d.size == -1 || d.received == d.size ) {
							d.status = Download.STATUS.COPYING;
							if( File.Exists( d.destination_filename ) ) {
								File.Delete( d.destination_filename );
							}
							// The existing destination is deleted first because File.Move does not
							// overwrite.
							File.Move( d.temporary_filename, d.destination_filename );
					 	} else {
							// The partial temporary file stays on disk in this case.
							d.status = Download.STATUS.ERROR;
							d.message = "Server connection lost (E0005)";
							return;
						}
					}
				} catch( Exception ex ) {
					//
					// Network connection broken or file is not writeable -> abort
					//
					if( write != null ) {
						write.Close();
					}
					d.status = Download.STATUS.ERROR;
					d.message = "Server connection lost (E0004)";
					Debug.LogError( ex.Message );
					return;
				} finally {
					// Closing the response closes its stream and frees the connection.
					response.Close();
				}
			} catch( Exception ex ) {
				// Could not connect
				d.status = Download.STATUS.ERROR;
				d.message = "Download error (E0002)";
				Debug.LogError( ex.Message );
				return;
			}
			// A cancelled download ends in ERROR, as CancelDownload set it, even where the thread
			// moved on to INPROGRESS meanwhile.
			if( !d.cancel ) {
				// Saves tracking so the COMPLETED state survives a restart and Init does not
				// launch the download again.
				d.status = Download.STATUS.COMPLETED;
				SaveTrackingData();
			} else {
				d.status = Download.STATUS.ERROR;
			}
		}
		public static void LaunchThread( Download d, bool no_background_thread = false ) {
			Debug.Log( "Downloading to " + d.destination_filename + " from " + d.URL );
			// A finished thread is joined and cleared so the same download can be launched again.
			if( d.download_thread != null && !d.download_thread.IsAlive ) {
				d.download_thread.Join();
				d.download_thread = null;
			}
			if( d.download_thread == null ) {
				d.cancel = false;
				d.status = Download.STATUS.CONNECTING;
				// Runs the transfer on the calling thread, blocking until it ends.
				if( no_background_thread ) {
					DownloadThread( d );
				} else {
					d.download_thread = new Thread( DownloadThread );
					d.download_thread.Start( d );
				}
			} else {
				Debug.LogError( "Download thread already active" );
			}
		}
		/// <summary>
		/// Returns non-null Download object which can be queried for progress etc. The
		/// ticket is an optional string you can pass which is saved into the file, if you
		/// do this then you can get the download object again using the same ticket. This
		/// will work across runs of the game. If the file is already fully downloaded it
		/// will exit immediately.
		/// </summary>
		public static Download StartDownload( string URL, string temporary_filename, string filename, string ticket = null, bool no_background_thread = false ) {
			Init();
			// A download already tracked for either path is returned as is, even if it has
			// completed.
			Download download = GetDownloadByDestination( filename );
			if( download != null ) {
				Debug.LogError( "Duplicate download" );
				return download;
			}
			download = GetDownloadByTemporary( temporary_filename );
			if( download != null ) {
				Debug.LogError( "Duplicate download" );
				return download;
			}
			if( ticket != null && ticket.Length > 0 ) {
				download = GetDownload( ticket, true );
				// A ticket already known, for example one restored by Init, is returned without
				// starting a new transfer.
				if( download.status != Download.STATUS.STARTING ) {
					return download;
				}
			} else {
				// A ticket-less download gets STARTING by default and is cleaned up by the next
				// Init instead of being resumed.
				download = new Download();
				download_list_mutex.WaitOne();
				downloads.Add( download );
				download_list_mutex.ReleaseMutex();
			}
			download.URL = URL;
			download.temporary_filename = temporary_filename;
			download.destination_filename = filename;
			SaveTrackingData();
			LaunchThread( download, no_background_thread );
			return download;
		}
	}
}
