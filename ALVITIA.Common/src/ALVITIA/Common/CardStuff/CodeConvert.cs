namespace ALVITIA.Common.CardStuff
{
    /// <summary>
    /// Lists the card code conversions. Each member carries a caption attribute whose text equals
    /// its own name, so the caption stays fixed when a member is renamed. Members get implicit
    /// values in declaration order starting at zero. If these numbers are stored or passed on
    /// elsewhere, inserting or reordering members changes their meaning, so new members belong at
    /// the end. Pairs such as HexToDec and HexInvertToDec differ only in the inversion step noted
    /// in their summaries. Both Sy14Type2 entries share the same code number in their summaries.
    /// </summary>
    public enum CodeConvert
    {
        /// <summary>
        /// Без преобразования
        /// </summary>
        [CardStuff.CodeConvertCaption("None")]
        None,
        /// <summary>
        /// Код 50005 - ?
        /// </summary>
        [CardStuff.CodeConvertCaption("FromSy14ToWiegand26")]
        FromSy14ToWiegand26,
        /// <summary>
        /// инверт
        /// </summary>
        [CardStuff.CodeConvertCaption("HexInvert")]
        HexInvert,
        /// <summary>
        /// Код 50006
        /// </summary>
        [CardStuff.CodeConvertCaption("SLR700AbaHex")]
        SLR700AbaHex,
        /// <summary>
        /// Код SLR-870 invert
        /// </summary>
        [CardStuff.CodeConvertCaption("SLR700AbaHexInvert")]
        SLR700AbaHexInvert,
        /// <summary>
        /// hex to ASCII
        /// </summary>
        [CardStuff.CodeConvertCaption("HexToASCII")]
        HexToASCII,
        /// <summary>
        /// hex to sy14
        /// </summary>
        [CardStuff.CodeConvertCaption("HexToSy14")]
        HexToSy14,
        /// <summary>
        /// Инверт t hex to sy14
        /// </summary>
        [CardStuff.CodeConvertCaption("HexInvertToSy14")]
        HexInvertToSy14,
        /// <summary>
        /// (Код 50009) - Нет данных
        /// </summary>
        [CardStuff.CodeConvertCaption("HexToSy14Type2")]
        HexToSy14Type2,
        /// <summary>
        /// (Код 50009) - Нет данных
        /// </summary>
        [CardStuff.CodeConvertCaption("HexInvertToSy14Type2")]
        HexInvertToSy14Type2,
        /// <summary>
        /// OK5325 to HID PROX (ABA)
        /// </summary>
        [CardStuff.CodeConvertCaption("OK5325ToHidProxAba")]
        OK5325ToHidProxAba,
        /// <summary>
        /// Hex to dec (10)
        /// </summary>
        [CardStuff.CodeConvertCaption("HexToDec10")]
        HexToDec10,
        /// <summary>
        /// Инверт t hex to dec (10)
        /// </summary>
        [CardStuff.CodeConvertCaption("HexInvertToDec10")]
        HexInvertToDec10,
        /// <summary>
        /// Пересчет кода Axxess NG
        /// </summary>
        [CardStuff.CodeConvertCaption("AxessNG")]
        AxessNG,
        /// <summary>
        /// Пересчет кода Axxess NG with Invert HEX
        /// </summary>
        [CardStuff.CodeConvertCaption("AxessNGInvert")]
        AxessNGInvert,
        /// <summary>
        /// Первые 8 символов
        /// </summary>
        [CardStuff.CodeConvertCaption("First8")]
        First8,
        /// <summary>
        /// Первые 8 символов (Invert)
        /// </summary>
        [CardStuff.CodeConvertCaption("First8Invert")]
        First8Invert,
        /// <summary>
        /// hex to dec
        /// </summary>
        [CardStuff.CodeConvertCaption("HexToDec")]
        HexToDec,
        /// <summary>
        /// Инверт t hex to dec
        /// </summary>
        [CardStuff.CodeConvertCaption("HexInvertToDec")]
        HexInvertToDec,
        /// <summary>
        /// из десятичного в шестнадцатеричный
        /// </summary>
        [CardStuff.CodeConvertCaption("DecToHex")]
        DecToHex,
        /// <summary>
        /// Инверт из десятичного в шестнадцатеричный
        /// </summary>
        [CardStuff.CodeConvertCaption("DecToHexInvert")]
        DecToHexInvert,
        /// <summary>
        /// DecToSy14Type2 (Код 50009)
        /// </summary>
        [CardStuff.CodeConvertCaption("DecToSy14Type2")]
        DecToSy14Type2,
        /// <summary>
        /// DecInvertToSy14Type2 (Код 50009)
        /// </summary>
        [CardStuff.CodeConvertCaption("DecInvertToSy14Type2")]
        DecInvertToSy14Type2,
        /// <summary>
        /// Первые 6 символов
        /// </summary>
        [CardStuff.CodeConvertCaption("First6")]
        First6,
        /// <summary>
        /// Первые 6 символов (Invert)
        /// </summary>
        [CardStuff.CodeConvertCaption("First6Invert")]
        First6Invert,
        /// <summary>
        /// Z2 to HID PROX (ABA)
        /// </summary>
        [CardStuff.CodeConvertCaption("Z2ToHidProxAba")]
        Z2ToHidProxAba,
        /// <summary>
        /// Без преобразования (прежние имена None)
        /// </summary>
        [CardStuff.CodeConvertCaption("None")]
        No = None,
        [CardStuff.CodeConvertCaption("None")]
        NoConvertHex = None,
    }

}
