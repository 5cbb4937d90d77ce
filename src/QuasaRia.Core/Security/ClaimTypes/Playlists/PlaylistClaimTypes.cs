/*
 * Defines playlist claim types under the segment Playlist/, singular, unlike the Playlists
 * description. Most suffixes match the property name. ClosePlaylist and RunPlaylist instead end in
 * "Close Playlist" and "Run Playlist", with a space, so their claim strings differ from their
 * property names.
 */
using System.ComponentModel;

namespace QuasaRia.Core.Security.ClaimTypes.Playlists
{
	[Description("Playlists")]
	public class PlaylistClaimTypes : ClaimTypes
	{
		protected override string BaseNamespace => base.BaseNamespace + "Playlist/";

		[Description("View Playlists")]
		public string ViewPlaylists => BaseNamespace + nameof(ViewPlaylists);

		[Description("Open Playlist")]
		public string OpenPlaylist => BaseNamespace + "OpenPlaylist";

		[Description("Create New Playlist")]
		public string CreateNewPlaylist => BaseNamespace + "CreateNewPlaylist";

		[Description("Delete Playlist")]
		public string DeletePlaylist => BaseNamespace + "DeletePlaylist";

		[Description("Close Playlist")]
		public string ClosePlaylist => BaseNamespace + "Close Playlist";

		[Description("Run Playlist")]
		public string RunPlaylist => BaseNamespace + "Run Playlist";

		[Description("Run All Open Playlists")]
		public string RunAllOpenPlaylists => BaseNamespace + "RunAllOpenPlaylists";

		[Description("Save Playlist")]
		public string SavePlaylist => BaseNamespace + "SavePlaylist";

		[Description("Save Report Result as Benchmark")]
		public string SaveReportResultAsBenchmark => BaseNamespace + "SaveReportResultAsBenchmark";

		[Description("Save Playlist Result as Benchmark")]
		public string SavePlaylistResultAsBenchmark => BaseNamespace + "SavePlaylistResultAsBenchmark";

		/// <summary>
		/// Has no Description attribute, but as a public string property it is still picked up by
		/// ClaimSetBuilder's reflection.
		/// </summary>
		public string UsePlaylistBenchmarks => BaseNamespace + "UsePlaylistBenchmarks";
	}
}
