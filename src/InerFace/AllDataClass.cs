/*
 * Loads tab-separated point definitions, one file per category, into OneDataClass arrays and joins
 * them into ALLInf in a fixed category order. Later calls go over ALLInf or a single category.
 * SetLang assigns labels, SetShowOut sets each point's ShotOut flag from JBUS memory, and the
 * InJbusData variants refresh only points whose ShotOut is set. LoadInf must run first, because
 * until then every array is empty and every loop does nothing.
 */
using System;
using CODE;

namespace InerFace
{
public class AllDataClass
	{
	/// <summary>
	/// Each category array starts empty, so the loops below can run before LoadInf. LoadFunction
	/// replaces the array with a new one.
	/// </summary>
	public OneDataClass[] Alarm=new OneDataClass[0];
	public OneDataClass[] Status=new OneDataClass[0];
	public OneDataClass[] Warning=new OneDataClass[0];
        public OneDataClass[] Measure=new OneDataClass[0];
        public OneDataClass[] Parameter=new OneDataClass[0];
        public OneDataClass[] Config=new OneDataClass[0];
	/// <summary>
	/// ALLInf holds the same object references as the category arrays, so a change made through
	/// either one is seen by both.
	/// </summary>
	public OneDataClass[] ALLInf=new OneDataClass[0];

	public void LoadInf(string InPath,bool ShowAll)
	   {
		// With ShowAll the DInf_ files are read and Config is not reloaded, so Config keeps
		// whatever it held before, which is empty on the first call.
		if(ShowAll)
		   {
			LoadFunction(ref Alarm,InPath+"\\DInf_Alarm");
			LoadFunction(ref Status,InPath+"\\DInf_Status");
			LoadFunction(ref Warning,InPath+"\\DInf_Warning");
			LoadFunction(ref Measure,InPath+"\\DInf_Measure");
			LoadFunction(ref Parameter,InPath+"\\DInf_Parameter");
		   }
		else
		   {
			LoadFunction(ref Alarm,InPath+"\\Inf_Alarm");
			LoadFunction(ref Status,InPath+"\\Inf_Status");
			LoadFunction(ref Warning,InPath+"\\Inf_Warning");
			LoadFunction(ref Measure,InPath+"\\Inf_Measure");
			LoadFunction(ref Parameter,InPath+"\\Inf_Parameter");
			LoadFunction(ref Config,InPath+"\\Inf_Config");
		   }

		ALLInf=new OneDataClass[Alarm.Length+Status.Length+Warning.Length+Measure.Length+Parameter.Length+Config.Length];
		// Categories are copied back to back, and MyAdr is where the next block starts. For
		// example, with 3 alarms and 2 statuses the statuses fill slots 3 and 4.
		int MyAdr=0;
		for(int i=0;i<Alarm.Length;i++) ALLInf[MyAdr+i]=Alarm[i];
		MyAdr+=Alarm.Length;
		for(int i=0;i<Status.Length;i++) ALLInf[MyAdr+i]=Status[i];
		MyAdr+=Status.Length;
		for(int i=0;i<Warning.Length;i++) ALLInf[MyAdr+i]=Warning[i];
		MyAdr+=Warning.Length;
		for(int i=0;i<Measure.Length;i++) ALLInf[MyAdr+i]=Measure[i];
		MyAdr+=Measure.Length;
		for(int i=0;i<Parameter.Length;i++) ALLInf[MyAdr+i]=Parameter[i];
		MyAdr+=Parameter.Length;
		for(int i=0;i<Config.Length;i++) ALLInf[MyAdr+i]=Config[i];
	   }
	public void SetLang(LanguageClass InLang)
	   {
		for(int i=0;i<ALLInf.Length;i++)
		   {
			ALLInf[i].SetLang(InLang);
		   }
	   }
	public void SetShowOut(JBUS_Tool.JBUSMemClass InJMC)
	   {
		for(int i=0;i<ALLInf.Length;i++)
		   {
			ALLInf[i].SetShowOut(InJMC);
		   }	   
	   }
	public void InJbusData(JBUS_Tool.JBUSMemClass InJMC)
	   {
		for(int i=0;i<ALLInf.Length;i++)
		   {
			if(ALLInf[i].ShotOut)
			   {
				ALLInf[i].InJbusData(InJMC);
			   }
		   }
	   }
	public void InJbusDataAlarm(JBUS_Tool.JBUSMemClass InJMC)
	   {
		for(int i=0;i<Alarm.Length;i++)
		   {
			if(Alarm[i].ShotOut)
			   {
				Alarm[i].InJbusData(InJMC);
			   }
		   }
	   }
	   /// <summary>
	   /// Unlike InJbusDataAlarm, this reads every alarm whether or not ShotOut is set.
	   /// </summary>
	   public void InitJbusDataAlarm(JBUS_Tool.JBUSMemClass InJMC)
	   {
		for(int i=0;i<Alarm.Length;i++)
		   {
				Alarm[i].InJbusData(InJMC);
		   }
	   }
	public void InJbusDataStatus(JBUS_Tool.JBUSMemClass InJMC)
	   {
		for(int i=0;i<Status.Length;i++)
		   {
			if(Status[i].ShotOut)
			   {
				Status[i].InJbusData(InJMC);
			   }
		   }
	   }
	public void InJbusDataWarning(JBUS_Tool.JBUSMemClass InJMC)
	   {
		for(int i=0;i<Warning.Length;i++)
		   {
			if(Warning[i].ShotOut)
			   {
				Warning[i].InJbusData(InJMC);
			   }
		   }
	   }
	/// <summary>
	/// Reads the whole file, treats its first line as a header and builds one point from each later
	/// line. Columns: 0 is a hex address, 1 is the DataKind as a decimal, 2 length, 3 ratio, 4 bit
	/// index, 5 text index, 6 max, 7 min. Columns 9 and 10 are flags that are true only for the
	/// exact text "TRUE".
	/// </summary>
	private void LoadFunction(ref OneDataClass[] ODC, string FileName)
	   {
		string[] MyData;
		string DataAll=FileTool.ReadFile(FileName);
		int MyAdress=0;
		DataKind MyKind=DataKind.Bool;
		int MyDataLen=0;
		float MyRatio=0;
		int	MyBool=0;
		int	MyDataIndex=0;
		float MyMax=0;
		float MyMin=0;
		bool MyUserEnable=false;
		bool MyDefault=false;

		// Removing carriage returns makes CRLF and LF line endings split the same way.
		DataAll=DataAll.Replace("\r","");
		string[] MySubs=DataAll.Split('\n');
		// One element per line after the header, so a file of N lines yields N-1 points.
		ODC=new OneDataClass[MySubs.Length-1];
		for(int i=0;i<ODC.Length;i++) ODC[i]=new OneDataClass();
		for(int i=1;i<MySubs.Length;i++)
		   {
			MyData=MySubs[i].Split('\t');
			// The address column is parsed as hexadecimal, so "1A" becomes 26.
			MyAdress=Convert.ToInt32(MyData[0],16);
			MyKind=(DataKind)Convert.ToInt32(MyData[1],10);
			MyDataLen=Convert.ToInt32(MyData[2],10);
			MyRatio=Convert.ToSingle(MyData[3]);
			MyBool=Convert.ToInt32(MyData[4],10);
			MyDataIndex=Convert.ToInt32(MyData[5],10);
			MyMax=Convert.ToSingle(MyData[6]);
			MyMin=Convert.ToSingle(MyData[7]);
			if(MyData[9].Equals("TRUE")) MyUserEnable=true;
			else MyUserEnable=false;
			if(MyData[10].Equals("TRUE")) MyDefault=true;
			else MyDefault=false;
			ODC[i-1].init(MyAdress,MyKind,MyDataLen,MyRatio,MyBool,MyDataIndex,MyMax,MyMin,MyUserEnable,MyDefault);
		   }
	   }
	}
}
