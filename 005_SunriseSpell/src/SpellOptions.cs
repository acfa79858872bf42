namespace Sunrise.Spell
{
    /// <summary>
    /// Option to PostProcess translation result
    /// To be combine using "OR"
    /// </summary>
    [System.Flags]
    public enum SpellOptions 
    {
        // Only return First letter of Word
        FirstLetterOnly  = 0x0001, // first unused bit

        // Translate all unknown Letter to ?
        // used to have the same size between speach text as original text
        // ex :  ... bla bla blabla  ? ?  ?  ? ? ?
        TranslateUnknowWordToInterrogation = 0x0002, // 2nd bit
 
        // Support unicode letter
        EnableUnicodeLetter = 0x0004, // 3rd bit
    };
}
