using ModuleShared;

using Newtonsoft.Json;

using System.Collections.Generic;

namespace StorePlugin.Stores;

/// <summary>
/// Id is a string to satisfy IStoreCategory. Json.NET reads a numeric id into it as text.
/// </summary>
internal class SpigetCategory : IStoreCategory
{
    [JsonProperty("id")]
    public string Id { get; set; } = "";

    [JsonProperty("name")]
    public string Name { get; set; } = "";
    /// <summary>
    /// Not mapped from JSON, so these fields stay empty.
    /// </summary>
    public string Description { get; set; } = "";
    public string IconUrl { get; set; } = "";
    public string IconName { get; set; } = "";
}

public class SpigetResource
{
  /// <summary>
  /// Numeric here, unlike SpigetCategory.Id. It needs converting to string to fill IStoreEntry.Id.
  /// </summary>
  [JsonProperty("id")]
  public int Id { get; set; } = 0;

  [JsonProperty("name")]
  public string Name { get; set; } = string.Empty;

  [JsonProperty("tag")]
  public string Tag { get; set; } = string.Empty;

  [JsonProperty("contributors")]
  public  string Contributors { get; set; } = string.Empty;

    [JsonProperty("likes")]
    public  int Likes { get; set; } = 0;

    [JsonProperty("file")]
    public SpigetFile File { get; set; } = new SpigetFile();

    [JsonProperty("testedVersions")]
    public string[] TestedVersions { get; set; } = Array.Empty<string>();

    [JsonProperty("links")]
    public Dictionary<string, string> Links { get; set; } = new Dictionary<string, string>();

    /// <summary>
    /// Has no initializer, so it is null when the response carries no rating. Check before reading
    /// Count or Average.
    /// </summary>
    [JsonProperty("rating")]
    public Rating Rating { get; set; }

    [JsonProperty("releaseDate")]
    public int ReleaseDate { get; set; } = 0;

    [JsonProperty("updateDate")]
    public int UpdateDate { get; set; } = 0;

    [JsonProperty("downloads")]
    public int Downloads { get; set; } = 0;

    /// <summary>
    /// When true, the download is hosted elsewhere and File.ExternalUrl applies.
    /// </summary>
    [JsonProperty("external")]
    public  bool External { get; set; } = false;

    /// <summary>
    /// Premium and Price relate to IStoreEntry.RequiresPayment and PaymentAmount. Price is read in
    /// the units named by Currency.
    /// </summary>
    [JsonProperty("premium")]
    public  bool Premium { get; set; } = false;

    [JsonProperty("price")]
    public  int Price { get; set; } = 0;

    [JsonProperty("currency")]
    public string Currency { get; set; } = string.Empty;

    [JsonProperty("icon")]
    public SpigetIcon Icon { get; set; } = new SpigetIcon();

    [JsonProperty("author")]
    public IdEntry Author { get; set; } = new IdEntry();

    [JsonProperty("category")]
    public IdEntry Category { get; set; } = new IdEntry();

    [JsonProperty("version")]
    public  SpigetVersion Version { get; set; } = new SpigetVersion();

    [JsonProperty("reviews")]
    public IdEntry[] Reviews { get; set; } = Array.Empty<IdEntry>();

    [JsonProperty("versions")]
    public IdEntry[] Versions { get; set; } = Array.Empty<IdEntry>();

    [JsonProperty("updates")]
    public IdEntry[] Updates { get; set; } = Array.Empty<IdEntry>();

    [JsonProperty("description")]
    public string Description { get; set; } = string.Empty;

    [JsonProperty("documentation")]
    public string Documentation { get; set; } = string.Empty;

    [JsonProperty("sourceCodeLink")]
    public string SourceCodeLink { get; set; } = string.Empty;

    [JsonProperty("donationLink")]
    public string DonationLink { get; set; } = string.Empty;
}

public class SpigetFile
{
    [JsonProperty("size")]
    public decimal Size { get; set; } = 0;

    [JsonProperty("type")]
    public string Type { get; set; } = string.Empty;

    [JsonProperty("sizeUnit")]
    public string SizeUnit { get; set; } = string.Empty;

    [JsonProperty("url")]
    public string Url { get; set; } = string.Empty;

    [JsonProperty("externalUrl")]
    public string ExternalUrl { get; set; } = string.Empty;
}

public class Rating
{
    [JsonProperty("count")]
    public int Count { get; set; } = 0;

    /// <summary>
    /// Decimal, so fractional averages are kept. IStoreEntry.RatingStars is an int and needs
    /// rounding.
    /// </summary>
    [JsonProperty("average")]
    public decimal Average { get; set; } = 0;
}
