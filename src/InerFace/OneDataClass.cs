/*
 * Describes one JBUS point: where it lives in JBUS memory, how its value is decoded and how it is
 * labelled. init fills the layout from a definition row. SetShowOut derives ShotOut from a bit in
 * JBUS memory. InJbusData decodes the current value by Kind into ValueB, ValueF, ValueL or StrVal.
 * SetLang picks the label and unit by address range.
 */
using System;

namespace InerFace
{
public class OneDataClass
	{
	public int MyAdress;
	public DataKind Kind;
	public int DataLen;
	public float DataRatio=1f;
	public string MyUnit = "";
	public string MyString = "";
	public string StrVal = "";
	public int BoolIndex;
	public int MyDataIndex;
	public float MaxVal = 200f;
	public bool UserUseEnable = true;
	public float LabelCount=12;
	public bool ValueB;
	public float ValueF;
	public long ValueL;
	public float MinVal;
	public bool ShotOut=false;
	public bool Default= false;
	public void init(int InAdress, DataKind InKind, int InDataLen, float InRatio, int InBoolIndex,int InDataindex, float InMax, float InMin, bool InUserUseEnable,bool InDefault)
       	   {
		MyAdress=InAdress;
		Kind=InKind;
		DataLen=InDataLen;
		DataRatio=InRatio;
		BoolIndex=InBoolIndex;
		MyDataIndex=InDataindex;
		MaxVal=InMax;
		MinVal=InMin;
		UserUseEnable=InUserUseEnable;
		Default=InDefault;
    	   }
	public void SetShowOut(JBUS_Tool.JBUSMemClass InJMC)
	   {
		// Addresses below 53264 map one to one onto words from 53760, with BoolIndex as the bit,
		// so 53250 gives word 53762. From 53264 on, sixteen addresses share one word: 53300 gives
		// word 36/16+53776 = 53778 and bit 53300%16 = 4.
		if(MyAdress<53264)
		   {
			int MyStart=(MyAdress-53248)+53760;

			ShotOut=InJMC.GetBool(MyStart,BoolIndex);
			return;
		   }
		else if(MyAdress>=53264)
		   {
			int MyStart=(MyAdress-53264)/16+53776;
			int MyBit=MyAdress%16;

			ShotOut=InJMC.GetBool(MyStart,MyBit);
			return;
		   }
	   }
	public void InJbusData(JBUS_Tool.JBUSMemClass InJMC)
	   {
		float MyVal=0f;
		if(Kind==DataKind.Bool)
		   {
			ValueB=InJMC.GetBool(MyAdress,BoolIndex);
		   }
		else if(Kind==DataKind.WORD)
		   {
			// The raw word is scaled by DataRatio, so 2305 with a ratio of 10 gives 230.5.
			MyVal=InJMC.GetWord(MyAdress)/DataRatio;
			SetValue(MyVal);
		   }
		else if(Kind==DataKind.SIGNWORD)
		   {
			int x=InJMC.GetWord(MyAdress);
			// Casting to Int16 reads the 16-bit word as signed, so 65535 becomes -1 before
			// scaling.
			x=(Int16)x;
			MyVal=x/DataRatio;
			SetValue(MyVal);
		   }
		else if(Kind==DataKind.DOUBLEWORD)
		   {
			MyVal=InJMC.GetDoubleWord(MyAdress)/DataRatio;
			// ValueL keeps the unscaled double word.
			ValueL=InJMC.GetDoubleWord(MyAdress);
			SetValue(MyVal);
		   }
		else if(Kind==DataKind.STRING)
		   {
			StrVal=InJMC.GetString(MyAdress,DataLen);
		   }
	   }
	public void SetLang(LanguageClass InLang)
	   {
		// Each branch starts at the previous bound: below 53256 is status, then warning up to
		// 53264, then 128 measure, 96 parameter and 128 config addresses. Addresses from 53616 up
		// keep their previous label.
		if(MyAdress<53256)
		   {
			MyString=InLang.StatusString[MyDataIndex];
			MyUnit="";
		   }
		else if(MyAdress<53264)
		   {
			MyString=InLang.WarningString[MyDataIndex];
			MyUnit="";
		   }
		else if(MyAdress<53264+128)
		   {
			MyString=InLang.MeasureString[MyDataIndex];
			MyUnit=InLang.UnitString[MyDataIndex];
		   }
		else if(MyAdress<53264+128+96)
		   {
			MyString=InLang.ParameterString[MyDataIndex];
			MyUnit="";
		   }
		else if(MyAdress<53264+128+96+128)
		   {
			MyString=InLang.ConfigString[MyDataIndex];
			MyUnit=InLang.ConfigUnit[MyDataIndex];
		   }
	   }
	/// <summary>
	/// Decimal places follow the ratio: 1 gives none, 10 one, 100 two, 1000 three. Any other ratio
	/// leaves StrVal unchanged, while ValueF is always updated.
	/// </summary>
	private  void SetValue(float MyVal)
	   {
		ValueF=MyVal;
		if(DataRatio==1f)
		   {
			StrVal=String.Format("{0:0}",MyVal);
		   }
		else if(DataRatio==10f)
		   {
			StrVal=String.Format("{0:0.0}",MyVal);
		   }
		else if(DataRatio==100f)
		   {
			StrVal=String.Format("{0:0.00}",MyVal);
		   }
		else if(DataRatio==1000f)
		   {
			StrVal=String.Format("{0:0.000}",MyVal);
		   }
	   }
	public OneDataClass()
	   {
	   }
	}
}
