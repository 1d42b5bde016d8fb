namespace InerFace
{
     /// <summary>
     /// Kinds of value a measurement can hold; member order fixes their integer values.
     /// </summary>
     public enum DataKind { Bool,WORD, DOUBLEWORD, SIGNWORD,STRING }; 
}
