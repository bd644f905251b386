using ModuleShared;

namespace StorePlugin;
/// <summary>
/// The members with bodies are default interface members. They can be reached only through an
/// IStoreEntry reference, and any entry type may override them.
/// </summary>
internal interface IStoreEntry
{
    /// <summary>
    /// The unique ID for this plugin entry in the store
    /// </summary>
    string Id { get; } //: unique

    /// <summary>
    /// The alpha-numeric unique ID for this plugin entry used in URLs
    /// </summary>
    string Slug { get; }

    /// <summary>
    /// The name of the plugin
    /// </summary>
    string Name { get; }

    /// <summary>
    /// A short description of what the plugin does
    /// </summary>
    string Description { get; }

    /// <summary>
    /// The plugin version
    /// </summary>
    string Version { get; }

    /// <summary>
    /// The name of the author(s) that submitted this plugin
    /// </summary>
    string AuthorName { get; }

    /// <summary>
    /// The unique id of the author(s) that submitted this plugin
    /// (from the store, not the forums)
    /// </summary>
    string AuthorId { get; }

    /// <summary>
    /// A set of tags used to describe this plugin
    /// </summary>
    string[] Tags { get; }

    /// <summary>
    /// A set of categories this plugin is tagged to, used for browsing the store by category
    /// </summary>
    string[] Categories { get; }

    /// <summary>
    /// The dependencies this plugin has in order to be able to install and run
    /// </summary>
    string[] Dependencies { get; }

    /// <summary>
    /// The provides this plugin offers for other plugins using the same mechanism
    /// </summary>
    string[] Provides { get; }

    /// <summary>
    /// The number of times this plugin has been downloaded (if known)
    /// </summary>
    int DownloadCount { get; }

    /// <summary>
    /// The url the app can access to "download" the plugin (may be from an external source or provider) 
    /// </summary>
    string DownloadUrl { get; }

    /// <summary>
    /// The url the app can link to for users to view the plugin source (github or equiv) 
    /// </summary>
    string SourceUrl { get; }

    /// <summary>
    /// Icon url
    /// </summary>
    string IconUrl { get; }

    /// <summary>
    /// A link to a place a user can view the discussions for this plugin
    /// </summary>
    string DiscussionUrl { get; }

    /// <summary>
    /// Screenshot urls, used for a gallery like feature for the plugin page
    /// </summary>
    string[] ScreenshotUrls { get; }

    /// <summary>
    /// Current rating of the plugin (out of 5)
    /// </summary>
    int? RatingStars { get; }

    /// <summary>
    /// The number of votes for the rating
    /// </summary>
    int? RatingCount { get; }

    /// <summary>
    /// Size of download and/or expanded, as available, in kilobytes
    /// </summary>
    int SizeKB { get; }

    //Info from the app itself

    /// <summary>
    /// A quick way to tell if this plugin is installed
    /// </summary>
    bool IsInstalled { get; set; }

    /// <summary>
    /// The version of the plugin that is installed (if it is installed)
    /// </summary>
    string InstalledVersion { get; set; }

    /// <summary>
    /// Does the install version differ from the store version (if both exist)
    /// - may not be reliable
    /// </summary>
    bool UpdateAvailable => IsInstalled && Version != InstalledVersion;

    /// <summary>
    /// Can be one click installed, or needs manual installation via commands/instructions, or is a manual download-and-copy-and-paste
    /// </summary>
    bool RequiresManualInstall => false;

    /// <summary>
    /// When was this plugin downloaded (if known)
    /// </summary>
    DateTime? InstalledDate { get; set; }

    /// <summary>
    /// Is the plugin currently enabled (if installed)
    /// </summary>
    bool IsEnabled { get; }

    /// <summary>
    /// Install updates as soon as they are available and this app starts
    /// </summary>
    bool AutoUpdate { get; }

    // Store/Payment info

    /// <summary>
    /// This "App" is available via a paid store and requires money 
    /// </summary>
    bool RequiresPayment => false;

    /// <summary>
    /// Currency for the payment amount
    /// </summary>
    string PaymentCurrency => string.Empty;

    /// <summary>
    /// The converted amount of the currency in its own notation (ie, USD = $5.50 or 5 USC 50 cents, AUD = $5.50 or (AU)$5 50 cents, Moneros = M50.0, etc)
    /// </summary>
    decimal PaymentAmount => 0.0M;
}
