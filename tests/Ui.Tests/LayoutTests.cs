/*
 * Inflates the app's layouts outside the running app and checks them against the ids and numbers
 * the code uses. Layouts pairs each layout, named by its Resource field or by a number, with its
 * ids separated by spaces; Value turns either form into the integer, parsing a number or reading
 * the static field of R.Layout or R.Id by reflection. Inflate makes sure the custom view
 * assemblies are loaded and an application context exists, then inflates without a parent. The
 * other facts pin the selectors' numbers to their Resource fields and check the views' starting
 * visibility and captions.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using R = Pelmerel.Mobile.DeltaMasterLight.Ui.Resource;

namespace Ui.Tests;

/// <summary>
/// Each layout the code inflates, with the ids the code looks up in it. Layouts and ids are named as
/// the code names them: by Resource name, or by the number where the code writes a number.
/// </summary>
public class LayoutTests
{
    /// <summary>
    /// A fresh TheoryData is built on each read. A numeric row only passes while the generated
    /// Resource constant keeps that value; the empty row for view_settings_space only checks that
    /// the layout inflates.
    /// </summary>
    public static TheoryData<string, string> Layouts => new()
    {
        { "2131427412", "2131231112 main_frame_holder main_frame_back_logo main_frame_topBorder main_frame_bottomBorder InterfaceLockView background search_header_layout searchView search_src_text cancel_search applicationManagementTableView kpiTableView swipeRefreshLayout NavigationBarContainer FrameContent" },
        { "NavigationBarView", "NavigationBarTitle NavigationBarDashboardsCollection NavigationBarApplicationManagementBarButton NavigationBarShareButton NavigationBarEditButton NavigationBarOkButton NavigationBarCancelButton NavigationBarSettingsButton NavigationBarSparklinesButton" },
        { "2131427363", "2131230896" },
        { "view_statusbar", "view_statusbar_pelmerel_applogo view_statusbar_pelmerel_logo view_statusbar_custom_logo" },
        { "kpizelle_kpi_fragment", "TableItem BackgroundView KpiValueGroupTitleContainer KpiValueGroupTitle KpiValueGroupLatestFilter PeriodsBorder KpiValueGroupLayoutBorder SparklineTransparentBackground PeriodsRecycler KpiValueGroupRecyclerView ChangeOutlierButton KpiDeviationRecyclerView SparklineCell" },
        { "PeriodsHeader", "PeriodCell_DateLabel PeriodCell_Border PeriodCell_SparklineDeviationValue PeriodCell_SparklineDeviationFormat" },
        { "KpiValueGroupHeader", "2131231470 2131231471 2131231467 2131231468" },
        { "kpizelle_kpi_abweichung_value", "kpi_cell_deviation_root labelBorder kpi_cell_deviation_label_text_view kpi_cell_deviation_value_text_view kpi_cell_deviation_format_text_view" },
        { "kpizelle_elements", "kpiGroupsList bottomMargin" },
        { "kpizelle_structures", "kpiGroupsList" },
        { "kpizelle_search_result", "tvKpiName tvStructureName tvElementName btItem btAddFilter btDisplayElement vBorder" },
        { "kpizelle_element", "KpiFrameworkTable_panel_Element KpiFrameworkTable_Label_KpiElementTitle_LabelContainer KpiFrameworkTable_Label_KpiElementTitle KpiFrameworkTable_ElementCell_ValueContainer KpiFrameworkTable_ElementCell_Indent KpiFrameworkTable_Label_KpiElementValue KpiFrameworkTable_Label_KpiElementValueNumberFormat KpiFrameworkTable_KpiElement_DeviationCollectionView KpiFrameworkTable_Sparkline_ElementSparkline" },
        { "l_Kpi_framework_table_element_deviation_cell", "table_item__layout value_label format_label" },
        { "kpizelle_structure", "tableItem_structure sortByStructureView sortByInformationValueView sortByDeviationValueView structureCellLabel structureCellIndent" },
        { "2131427505", "2131231157 2131231155 2131231156" },
        { "kpizelle_info_item", "kpi_dashboard_info_element_cell__layout kpi_dashboard_info_element_cell__label kpi_dashboard_info_element_cell__spacer" },
        { "2131427501", "2131230948 dummyElementsCellIndentation dummyElementsCellBackground" },
        { "Sparkline", "SparklineRecyclerView SparklineCaptionLabel SparklineLabelContainer SparklineValueLabel SparklineValueFormatLabel" },
        { "SparklineBar", "kpidashboard_sparkline_bar_cell kpidashboard_sparkline_bar" },
        { "2131427396", "activityIndicator" },
        { "2131427397", "applicationCardContainer applicationNameTextView lastUpdateTextView infoTextView selectionView offlineDataImage activityIndicatorView updateAvailableTextView" },
        { "2131427398", "localApplicationCardContainer applicationNameTextView localApplicationTextField dateTextView" },
        { "2131427399", "localApplicationsCardContainer localApplicationsNameTextView localApplicationsNewButton" },
        { "2131427400", "serverCardContainer serverNameTextView serverInfoTextView serverUpdatesTextView" },
        { "2131427401", "urlApplicationCardContainer urlApplicationNameTextView" },
        { "settings_appbar_layout", "settingsAppBarText settingsViewFrame settingsList settingsAppBarButton settingsMainFrame FragmentSettingsNotifications 2131231327" },
        { "view_settings_button", "settingsList_button settingsList_button_button settingsList_button_subtitle settingsList_arrow" },
        { "view_settings_switch", "settingsList_button settingsList_button_button settingsList_switch" },
        { "view_settings_text", "settingsList_button settingsList_button_button" },
        { "view_settings_textField", "settingsList_button settingsList_button_button settingsList_button_editor" },
        { "view_settings_valueSelect", "settingsList_valueSelect_title settingsList_valueSelect_spinner" },
        { "view_settings_space", "" },
        { "server_settings_appbar_layout", "serverSettingsList serverSettingsAppBarText serverSettingsAppBarSaveButton serverSettingsAppBarCloseButton serverSettingsActivityIndicator" },
        { "View_Settings_Notifications", "SettingsNotificationsAppbarTitle SettingsNotificationsAppbarCloseButton SettingsNotificationsTitleLabel SettingsNotificationsTitleEditText SettingsNotificationsBodyLabel SettingsNotificationsBodyEditText SettingsNotificationsDelayLabel SettingsNotificationsDelayEditText SettingsNotificationsSendButton SettingsNotificationsHintLabel" },
        { "2131427395", "2131231078 2131231077 2131231080" },
        { "2131427385", "2131230912 2131230911 2131230914" },
        { "2131427405", "2131231106 2131231104 2131231105 2131231107" },
        { "view_settings_about", "AboutViewFrame view_settings_about_version AboutVersionDetails view_settings_about_copyright ShowEulaButton ShowPrivacyPolicyButton" },
        { "view_settings_eula", "settings_headerTitle about_body_text" },
        { "view_structurefilters", "view_structurefilters_appbar_name_label view_structurefilters_appbar_close_button view_structurefilters_list" },
        { "view_structurefilter_entry", "view_structurefilter_overview_list_name view_structurefilter_overview_list_element" },
        { "MainActivityKpiValueGroupEditor", "KpiValueGroupEditor_AppBarText KpiValueGroupEditor_KpiNameLabel KpiValueGroupEditor_KpiNameField KpiValueGroupEditor_PeriodLabel KpiValueGroupEditor_PeriodField KpiValueGroupEditor_FactorLabel KpiValueGroupEditor_FactorSwitch KpiValueGroupEditor_ValueLabel KpiValueGroupEditor_ValueField KpiValueGroupEditor_OkButton KpiValueGroupEditor_CancelButton KpiValueGroupEditor_OkButtonBorder PanelAboveKeyboard PanelAboveKeyboardLL DoneButton PreventTouchOutsideOrigin MillionButton ThousandButton NegativeValueButton UpButton DownButton AboveKeyboardScrollSpace" },
        { "2131427384", "2131230928 2131230925 2131230923 2131230921 2131230920 2131230924" },
        { "dialog_alert", "ok title message" },
    };

    [Theory]
    [MemberData(nameof(Layouts))]
    public void Layout_holds_the_views_the_code_looks_up(string layout, string ids)
    {
        // A layout name missing from R.Layout throws from Value instead of failing an assertion.
        var root = Inflate(layout);

        // RemoveEmptyEntries turns the empty id string into no ids; the Where runs lazily inside
        // Assert.Empty, which then lists every missing id.
        var missing = ids.Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Where(id => root.FindViewById(Value(typeof(R.Id), id)) == null);
        Assert.Empty(missing);
    }

    /// <summary>
    /// Each number is paired with the field at the same index, so the first, 2131427390, must equal
    /// kpizelle_kpi_fragment and the last NavigationBarDashboardsCollectionItem; the order of both
    /// arrays must stay in step.
    /// </summary>
    [Fact]
    public void Template_selector_numbers_are_the_adapters_case_labels()
    {
        // KpiViewSourceTemplateSelector / KpiViewElementTemplateSelector against KpiTableSourceAdapter /
        // KpiTableKpiGroupColumnAdapter, and DashboardsCollectionAdapter's item layout.
        Assert.Equal(
            new[] { 2131427390, 2131427391, 2131427392, 2131427506, 2131427501, 2131427502, 2131427504, 2131427505, 2131427507, 2131427363 },
            new[] { R.Layout.kpizelle_kpi_fragment, R.Layout.kpizelle_elements, R.Layout.kpizelle_structures, R.Layout.kpizelle_search_result,
                R.Layout.kpizelle_kpi_dummy, R.Layout.kpizelle_element, R.Layout.kpizelle_info_item, R.Layout.kpizelle_kpi_group_show_more,
                R.Layout.kpizelle_structure, R.Layout.NavigationBarDashboardsCollectionItem });
    }

    [Fact]
    public void Layouts_start_as_the_view_models_start()
    {
        // Before DashboardsVm's UpdateButtons reaches the bar: CommonButtons only.
        var bar = Inflate("NavigationBarView");
        // Where keeps the list's order, so the expected names must follow the same order; the
        // Dashboards collection is left out.
        var shown = new[] { "NavigationBarApplicationManagementBarButton", "NavigationBarShareButton", "NavigationBarEditButton", "NavigationBarOkButton",
                "NavigationBarCancelButton", "NavigationBarSparklinesButton", "NavigationBarSettingsButton" }
            .Where(id => bar.FindViewById(Value(typeof(R.Id), id))!.Visibility == ViewStates.Visible);
        // Only these two buttons are visible as laid out; the other five start hidden or gone.
        Assert.Equal(new[] { "NavigationBarApplicationManagementBarButton", "NavigationBarSettingsButton" }, shown);

        // PasswordDialogView sets no captions; the application cell's spinner shows only when busy.
        var dialog = Inflate("dialog_password");
        // The captions come from the layout itself, since the dialog's view sets none.
        Assert.Equal("Cancel", dialog.FindViewById<Button>(R.Id.passwordDialogCancelButton)!.Text);
        Assert.Equal("OK", dialog.FindViewById<Button>(R.Id.passwordDialogOkButton)!.Text);
        // Gone, not Invisible, so the spinner takes no room in the cell until the cell is busy.
        Assert.Equal(ViewStates.Gone, Inflate("applicationmanagement_application_cell").FindViewById(R.Id.activityIndicatorView)!.Visibility);
    }

    private static View Inflate(string layout)
    {
        // The inflater finds view classes among the loaded assemblies.
        _ = typeof(R).Assembly;
        // Touching both assemblies loads them, so the inflater can resolve the Resource and
        // MvvmCross view classes named in the XML.
        _ = typeof(MvvmCross.DroidX.RecyclerView.MvxRecyclerView).Assembly;

        // Views read the application context (display metrics), which the host creates first.
        var context = Android.App.ActivityThread.Application ?? Android.App.ActivityThread.CreateApplication(typeof(Android.App.Application));
        // With a null parent the inflater returns the layout's own root view, and the root's XML
        // layout parameters are not applied.
        return LayoutInflater.From(context).Inflate(Value(typeof(R.Layout), layout), null);
    }

    /// <summary>
    /// A name that parses as an integer is used as is and never looked up; any other name must be a
    /// public static field of the given class, or GetValue is called on null and throws.
    /// </summary>
    private static int Value(Type resourceClass, string name) =>
        int.TryParse(name, out var number) ? number : (int)resourceClass.GetField(name)!.GetValue(null)!;
}
