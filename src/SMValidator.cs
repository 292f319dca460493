/*
 * Checks text in a brace-and-colon SM format and collects error messages in a debug text buffer.
 * ValidateSMProject strips whitespace, finds name{...} sections, and passes each
 * semicolon-separated entry of the patterns section to ValidatePattern. ValidatePattern splits the
 * entry's header on ':' and sends each '|' marker to the point or block marker check, which in
 * turn use the float, unsigned-integer and interpolation checks. The public isValid field is
 * shared state: ValidateSMProject sets it true once a patterns section is found, and each marker
 * check ANDs its result into it, so one failing marker leaves the whole run false.
 */
using System.Text.RegularExpressions;
using Godot;

public partial class SMValidator : Node {
    /// <summary>
    /// Running result across calls; marker checks only ever clear it, and ValidateSMProject is
    /// where it is set back to true.
    /// </summary>
    public bool isValid = false;

    [Signal]
    public delegate void AddToDebugBufferEventHandler(string message);
    /// <summary>
    /// Starts null; concatenating onto null in C# yields just the message, so the first append
    /// needs no reset.
    /// </summary>
    string? _debugText;

    // Debug Message Buffer
    public void DebugMessage(string message) {
        _debugText += message;
    }

    public void DebugMessageLn(string message) {
        _debugText += message + "\n";
    }

    public void ResetDebugOutput() {
        _debugText = "";
    }

    public override void _Ready() {}

    /// <summary>
    /// The whole accumulated buffer is emitted every frame, not only new text, until
    /// ResetDebugOutput empties it.
    /// </summary>
    public override void _Process(double delta) {
        // Push the current debug output to the connected signal
        EmitSignal(SignalName.AddToDebugBuffer, _debugText);
    }

    // Validate SM code for a POINT pattern style marker
    // Works for pretty much all floating-point expressions/numbers
    public bool ValidatePointMarker(string smCode) {
        // Whitespace is stripped before splitting, so " 1 , 2 , S " becomes the three parameters
        // "1", "2" and "S".
        smCode = RemoveWhitespace(smCode);
        string[] paramList = smCode.Split(',');
        bool isValid;
        switch (paramList.Length) {
            case 1:
                isValid = ValidateFloatExpression(paramList[0]);
                break;
            case 2:
                isValid = ValidateFloatExpression(paramList[0]) && ValidateFloatExpression(paramList[1]);
                break;
            case 3:
                isValid = ValidateFloatExpression(paramList[0]) && ValidateFloatExpression(paramList[1]) && ValidateInterpolationType(paramList[2]);
                break;
            default:
                GD.PrintErr("Invalid syntax: Point Marker must have 1-3 parameters");
                DebugMessageLn("Invalid syntax: Point Marker must have 1-3 parameters");
                isValid = false;
                break;
        }
        // The local result shadows the field; ANDing it in lets callers such as ValidatePattern
        // learn of failures without reading return values.
        this.isValid &= isValid;
        return isValid;
    }
    public bool ValidateBlockMarker(string smCode) {
        smCode = RemoveWhitespace(smCode);
        string[] paramList = smCode.Split(',');
        bool isValid = true;
        if (paramList.Length != 3) {
            GD.PrintErr("Error: Block marker must have 3 parameters");
            DebugMessage("\nError: Block marker must have 3 parameters;");
            isValid = false;
        }
        else {
            // Short-circuits, so after the first failing parameter the later ones are neither
            // checked nor reported.
            isValid = ValidateUInt(paramList[0]) && ValidateFloatExpression(paramList[1]) && ValidateFloatExpression(paramList[2]);
        }
        this.isValid &= isValid;
        return isValid;
    }
    public bool ValidatePattern(string smCode) {
        smCode = RemoveWhitespace(smCode);
        // For "0:a:1,2|3" this gives three components, so the type defaults to point and the
        // markers are "1,2" and "3"; "0:a:block:0,1,2" gives four with type "block".
        string[] header = smCode.Split(':');
        string head_type = "";
        foreach(string head in header) GD.Print(head);
        switch (header.Length) {
            case 3:
                // Default to point pattern if no pattern head type is given
                head_type = "point";
                break;
            case 4:
                head_type = header[2];
                break;
            default:
                GD.PrintErr("Error: Pattern must have 3 or 4 header components (including marker list)!");
                DebugMessageLn("Error: Pattern must have 3 or 4 components (it currently has " + header.Length + ")");
                isValid = false;
                // An empty entry, such as the one after a trailing ';', splits into a single
                // component, so there is no second component to name.
                if (header.Length > 1) DebugMessageLn(", in pattern " + header[1]);
                return isValid;
        }
        // This reads the shared field, so if an earlier pattern already cleared it, header[0] is
        // not checked and this pattern fails too.
        isValid = isValid && ValidateUInt(header[0]);
        if (!isValid) return isValid;

        // Now we need to split the pattern marker target at the | symbol and validate it marker by marker!
        string[] pattern_markerstrings = header[header.Length-1].Split('|');
        // Now for each marker, we exec the correct validation methods depending on pattern type
        switch (head_type) {
            case "point":
                for (int i = 0; i < pattern_markerstrings.Length; i++) {
                    if (!ValidatePointMarker(pattern_markerstrings[i])) DebugMessage(" in parameter " + i);
                }
                break;
            case "block":
                for (int i = 0; i < pattern_markerstrings.Length; i++) {
                    if (!ValidateBlockMarker(pattern_markerstrings[i])) DebugMessage(" in parameter " + i);
                }
                break;
            default:
                GD.PrintErr("Error: Unknown pattern type: " + head_type);
                DebugMessage("Error: Unknown pattern type: '" + head_type + "'");
                isValid = false;
                break;
        }
        // The field here also reflects failures from marker checks in this and earlier patterns.
        if (!isValid) DebugMessageLn(", in pattern " + header[1]);
        GD.Print(isValid);
        return isValid;
    }

    public bool ValidateSMProject(string smCode) {
        // Matches a word followed by the shortest run up to the first '}', e.g. "patterns{...}" in
        // the whitespace-free text.
        Regex header_syntax_matcher = new Regex(@"\w+{.*?}");

        smCode = RemoveWhitespace(smCode);
        MatchCollection header_matches = header_syntax_matcher.Matches(smCode);
        string[] headersAndSections = new string[header_matches.Count];
        // Copy all header matches into a new array read to split them further
        for (int i = 0; i < header_matches.Count; i++) {
            headersAndSections[i] = header_matches[i].Value;
        }

        // Lets validate how many and which headers we found
        DebugMessage("Found " + headersAndSections.Length + " headers: ");
        bool patternsFound = false;
        string[] patternsSections = {};
        foreach (string headerAndSection in headersAndSections) {
            string header = headerAndSection.Split('{')[0];
            DebugMessage(header + " ");

            if (header == "patterns") {
                patternsFound = true;
                // Take the section body, remove the closing bracket and split patterns by semicolon...
                patternsSections = headerAndSection.Split('{')[1].Replace("}", "").Split(';');
            }
        }
        DebugMessageLn("");

        if (!patternsFound) {
            GD.PrintErr("Error: No patterns section found.");
            DebugMessageLn("Error: No patterns section found.");
            isValid = false;
            return isValid;
        }
        else {
            // Reset before checking patterns so only their marker checks can clear it.
            isValid = true;
        }

        // Validate found patterns now
        foreach (string pattern in patternsSections) {
            // The return value is ignored; the outcome is read from the field.
            ValidatePattern(pattern);
        }
        if (isValid) DebugMessageLn("SMCode is valid!");
        return isValid;
    }

    public bool ValidateFloatExpression(string text) {
        text = RemoveWhitespace(text);
        // Accepts only digits, '.', '*', '/', '+' and '-', so "1.5*2" passes while "x" and the
        // empty string fail.
        Regex float_validator = new Regex(@"^[\d\.*/+-]+$");
        if (float_validator.IsMatch(text)) return true;
        DebugMessage("\nInvalid float/expression: '" + text + "'; ");
        return false;
    }

    public bool ValidateInterpolationType(string text) {
        // Case-insensitive, so "S" and "s" both pass.
        string lower = text.ToLower();
        if (lower == "s") return true; // Smooth
        if (lower == "l") return true; // Linear
        if (lower == "h") return true; // Hold
        DebugMessage("\nInvalid interpolation: '" + text + "'; ");
        return false;
    }

    public bool ValidateUInt(string text) {
        // No sign or decimal point: "12" passes, "-1" and "" fail.
        Regex uint_matcher = new Regex(@"^\d+$");
        if (uint_matcher.IsMatch(text)) return true;
        DebugMessage("Invalid UInt: '" + text + "'; ");
        return false;
    }

    static string RemoveWhitespace(string text) {
        return Regex.Replace(text, @"\s+", "");
    }


}
