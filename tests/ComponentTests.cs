/*
 * Checks single client components directly, with no chat server: the TMP digit and phone number
 * validators, the fill percentage label, and the dropdown sample's button handler. The assembly
 * attribute turns off parallel runs, so tests that reset the shared Engine and the static client
 * state run one at a time. Serialize writes private fields by reflection, which lets a component
 * be wired with no scene.
 */
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ComponentTests {
    [Fact]
    public void DigitValidatorKeepsDigitsAndRefusesTheRest() {
        var validator = new TMP_DigitValidator();
        string text = "";
        int pos = 0;
        // Validate returns the accepted character and appends it at pos, while a refused one
        // returns 0 and leaves both untouched, so '7' then 'a' leaves "7" at position 1.
        Assert.Equal('7', validator.Validate(ref text, ref pos, '7'));
        Assert.Equal((char)0, validator.Validate(ref text, ref pos, 'a'));
        Assert.Equal(("7", 1), (text, pos));
    }

    [Fact]
    public void PhoneNumberValidatorFormatsDigitsTypedOneByOne() {
        var validator = new TMP_PhoneNumberValidator();
        string text = "";
        int pos = 0;
        // The validator inserts the brackets, space and dash itself as the text grows, so ten bare
        // digits come out as "(123) 456-7890".
        foreach (char ch in "1234567890")
            validator.Validate(ref text, ref pos, ch);
        Assert.Equal("(123) 456-7890", text);
    }

    [Fact]
    public void FillValueNumberShowsTheFillAsAWholePercentage() {
        Engine.Reset();
        var go = new GameObject("fill");
        Text text = go.AddComponent<Text>();
        go.AddComponent<FillValueNumber>().TargetImage = new GameObject("image").AddComponent<Image>();
        go.GetComponent<FillValueNumber>().TargetImage.fillAmount = 0.426f;
        // One frame lets the component write its label: a fill of 0.426 is 42.6 percent, which
        // rounds to 43.
        Engine.Frame();
        Assert.Equal("43", text.text);
    }

    [Fact]
    public void DropdownSampleShowsTheSelectionOrTheError() {
        var sample = new GameObject("sample").AddComponent<DropdownSample>();
        TextMeshProUGUI text = Serialize(sample, "text", new GameObject("text").AddComponent<TextMeshProUGUI>());
        Serialize(sample, "dropdownWithoutPlaceholder", new GameObject("a").AddComponent<TMP_Dropdown>()).value = 2;
        TMP_Dropdown withPlaceholder = Serialize(sample, "dropdownWithPlaceholder", new GameObject("b").AddComponent<TMP_Dropdown>());
        withPlaceholder.value = 1;
        // With values 2 and 1 the label lists both, without placeholder first; a value of -1 on
        // the placeholder dropdown counts as no selection.
        sample.OnButtonClick();
        Assert.Equal("Selected values:\n2 - 1", text.text);
        withPlaceholder.value = -1;
        sample.OnButtonClick();
        Assert.Equal("Error: Please make a selection", text.text);
    }

    // Sets a [SerializeField] field as the Inspector does.
    private static T Serialize<T>(object target, string field, T value) {
        // Only non-public instance fields are searched, so a wrong field name makes GetField
        // return null and SetValue throw.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        return value;
    }
}
