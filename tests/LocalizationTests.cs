using Xunit;

public class LocalizationTests
{
    [Fact]
    public void GermanRowTranslatesAndMissingRowKeepsOriginal()
    {
        var data = new StructuredLocalizationData();
        var row = new StructuredLocalizationData.Row("ok", "button", "OK");
        row.translations[2] = "Okay";
        data.rows.Add(row);

        LocalizedDictionary.SetUpLanguage(data, "de");
        Assert.Equal("Okay", "OK".Translation());
        Assert.Equal("Map", "Map".Translation());

        LocalizedDictionary.SetUpLanguage(new StructuredLocalizationData(), "en");
        Assert.Equal("OK", "OK".Translation());
    }
}
