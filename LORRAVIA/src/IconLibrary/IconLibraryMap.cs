/*
 * Pairs the name a command or menu asks for with the spelling of an icon resource, as one
 * immutable object. The shared entries are get-only static properties whose initializers each
 * build one instance when the class is first used, so every read of, say, FileSave returns that
 * same object. Nothing here looks a name up, checks it or lists the entries; callers read Name and
 * ResourceName off an entry directly. The class keeps reference equality, so an entry built
 * elsewhere with the same two strings is a different object from the static one.
 */
namespace LORRAVIA.IconLibrary
{
	/// <summary>
	/// Pairs a command's icon name with the name of its icon resource. The shared icons of the
	/// application are the static properties below; a program adds its own the same way (see
	/// DipsIconLibraryMap). The art behind the resource names is a blank placeholder here.
	/// </summary>
	public sealed class IconLibraryMap
	{
		/// <summary>
		/// Stores both strings as given, with no check for null, empty or duplicate names; neither
		/// can change afterwards because both properties are get-only and set only here.
		/// </summary>
		public IconLibraryMap(string name, string resourceName)
		{
			Name = name;
			ResourceName = resourceName;
		}

		/// <summary>The name the commands and menus pass as their icon name.</summary>
		public string Name { get; }

		/// <summary>The name of the icon resource, copied exactly as the library spells it.</summary>
		public string ResourceName { get; }

		/// <summary>
		/// In each entry below, the first argument matches the property's own name, and the
		/// resource name is that name split before each word's capital, lowercased and joined by
		/// underscores, so "EditZoomToFit" gives "edit_zoom_to_fit".
		/// </summary>
		public static IconLibraryMap AppIcon { get; } = new IconLibraryMap("AppIcon", "app_icon");
		public static IconLibraryMap ChartCopy { get; } = new IconLibraryMap("ChartCopy", "chart_copy");
		public static IconLibraryMap ChartExcel { get; } = new IconLibraryMap("ChartExcel", "chart_excel");
		public static IconLibraryMap ChartProperties { get; } = new IconLibraryMap("ChartProperties", "chart_properties");
		public static IconLibraryMap ContourOptions { get; } = new IconLibraryMap("ContourOptions", "contour_options");
		public static IconLibraryMap DarkMode { get; } = new IconLibraryMap("DarkMode", "dark_mode");
		public static IconLibraryMap DisplayOptions { get; } = new IconLibraryMap("DisplayOptions", "display_options");
		public static IconLibraryMap EditCancel { get; } = new IconLibraryMap("EditCancel", "edit_cancel");
		public static IconLibraryMap EditCheck { get; } = new IconLibraryMap("EditCheck", "edit_check");
		public static IconLibraryMap EditRedo { get; } = new IconLibraryMap("EditRedo", "edit_redo");
		public static IconLibraryMap EditTool { get; } = new IconLibraryMap("EditTool", "edit_tool");
		public static IconLibraryMap EditUndo { get; } = new IconLibraryMap("EditUndo", "edit_undo");
		public static IconLibraryMap EditZoomToFit { get; } = new IconLibraryMap("EditZoomToFit", "edit_zoom_to_fit");
		public static IconLibraryMap FileClose { get; } = new IconLibraryMap("FileClose", "file_close");
		public static IconLibraryMap FileCopy { get; } = new IconLibraryMap("FileCopy", "file_copy");
		public static IconLibraryMap FileExport { get; } = new IconLibraryMap("FileExport", "file_export");
		public static IconLibraryMap FileImport { get; } = new IconLibraryMap("FileImport", "file_import");
		public static IconLibraryMap FileNew { get; } = new IconLibraryMap("FileNew", "file_new");
		public static IconLibraryMap FileOpen { get; } = new IconLibraryMap("FileOpen", "file_open");
		public static IconLibraryMap FileProjectSettings { get; } = new IconLibraryMap("FileProjectSettings", "file_project_settings");
		public static IconLibraryMap FileProjectSummary { get; } = new IconLibraryMap("FileProjectSummary", "file_project_summary");
		public static IconLibraryMap FileReportGenerator { get; } = new IconLibraryMap("FileReportGenerator", "file_report_generator");
		public static IconLibraryMap FileSave { get; } = new IconLibraryMap("FileSave", "file_save");
		/// <summary>
		/// A three-word name becomes three underscore-separated parts, so "FileSaveAs" gives
		/// "file_save_as".
		/// </summary>
		public static IconLibraryMap FileSaveAs { get; } = new IconLibraryMap("FileSaveAs", "file_save_as");
		public static IconLibraryMap GraphChart { get; } = new IconLibraryMap("GraphChart", "graph_chart");
		public static IconLibraryMap GraphCumulative { get; } = new IconLibraryMap("GraphCumulative", "graph_cumulative");
		public static IconLibraryMap GraphRegression { get; } = new IconLibraryMap("GraphRegression", "graph_regression");
		public static IconLibraryMap GraphScatter { get; } = new IconLibraryMap("GraphScatter", "graph_scatter");
		public static IconLibraryMap InfoHelp { get; } = new IconLibraryMap("InfoHelp", "info_help");
		/// <summary>
		/// A name of one word is only lowercased, so "Information" gives "information".
		/// </summary>
		public static IconLibraryMap Information { get; } = new IconLibraryMap("Information", "information");
		public static IconLibraryMap InputDistribution { get; } = new IconLibraryMap("InputDistribution", "input_distribution");
		public static IconLibraryMap JointStatistics { get; } = new IconLibraryMap("JointStatistics", "joint_statistics");
		/// <summary>
		/// Entries are in case-insensitive alphabetical order of Name, which is why
		/// "RelativeFrequency" comes before "RSInsight"; an ordinal sort would put "RS" first
		/// because uppercase letters sort before lowercase.
		/// </summary>
		public static IconLibraryMap RelativeFrequency { get; } = new IconLibraryMap("RelativeFrequency", "relative_frequency");
		/// <summary>
		/// A run of capitals stays one word, and the next word starts at its last capital, so
		/// "RSInsight" gives "rs_insight" and "RSLogImport" gives "rs_log_import".
		/// </summary>
		public static IconLibraryMap RSInsight { get; } = new IconLibraryMap("RSInsight", "rs_insight");
		public static IconLibraryMap RSLogImport { get; } = new IconLibraryMap("RSLogImport", "rs_log_import");
		/// <summary>
		/// A lone capital between lowercase letters is a word of its own, so "ShapeMetriXImport"
		/// gives "shape_metri_x_import"; take each resource name from the library's spelling rather
		/// than from this pattern.
		/// </summary>
		public static IconLibraryMap ShapeMetriXImport { get; } = new IconLibraryMap("ShapeMetriXImport", "shape_metri_x_import");
		public static IconLibraryMap ShapeMetriXLogo { get; } = new IconLibraryMap("ShapeMetriXLogo", "shape_metri_x_logo");
		public static IconLibraryMap TechnicalSupport { get; } = new IconLibraryMap("TechnicalSupport", "technical_support");
		public static IconLibraryMap ToolAngle { get; } = new IconLibraryMap("ToolAngle", "tool_angle");
		public static IconLibraryMap ToolArrow { get; } = new IconLibraryMap("ToolArrow", "tool_arrow");
		public static IconLibraryMap ToolDelete { get; } = new IconLibraryMap("ToolDelete", "tool_delete");
		public static IconLibraryMap ToolEllipse { get; } = new IconLibraryMap("ToolEllipse", "tool_ellipse");
		public static IconLibraryMap ToolFilter { get; } = new IconLibraryMap("ToolFilter", "tool_filter");
		public static IconLibraryMap ToolGear { get; } = new IconLibraryMap("ToolGear", "tool_gear");
		public static IconLibraryMap ToolImage { get; } = new IconLibraryMap("ToolImage", "tool_image");
		public static IconLibraryMap ToolLine { get; } = new IconLibraryMap("ToolLine", "tool_line");
		public static IconLibraryMap ToolPolygon { get; } = new IconLibraryMap("ToolPolygon", "tool_polygon");
		public static IconLibraryMap ToolPolyline { get; } = new IconLibraryMap("ToolPolyline", "tool_polyline");
		public static IconLibraryMap ToolRectangle { get; } = new IconLibraryMap("ToolRectangle", "tool_rectangle");
		public static IconLibraryMap ToolText { get; } = new IconLibraryMap("ToolText", "tool_text");
		/// <summary>
		/// "Update" is a single word and its resource name is just "update", while "UpdateAuto" and
		/// "UpdateDallatix" each add one word, giving "update_auto" and "update_dallatix".
		/// </summary>
		public static IconLibraryMap Update { get; } = new IconLibraryMap("Update", "update");
		public static IconLibraryMap UpdateAuto { get; } = new IconLibraryMap("UpdateAuto", "update_auto");
		public static IconLibraryMap UpdateDallatix { get; } = new IconLibraryMap("UpdateDallatix", "update_dallatix");
		public static IconLibraryMap WindowHorizontally { get; } = new IconLibraryMap("WindowHorizontally", "window_horizontally");
		public static IconLibraryMap WindowVertically { get; } = new IconLibraryMap("WindowVertically", "window_vertically");
	}
}
