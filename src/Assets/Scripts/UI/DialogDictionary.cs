/*
 * Supplies the UI texts for three language cases: "EN" gives English, "AR" gives an empty string,
 * and any other code gives German. It also answers situation questions from a semicolon-separated
 * table that Start loads into a static array. Because the array is static and filled only in
 * Start, the question getters throw NullReferenceException if they are called before a
 * DialogDictionary instance has started. The fixed-string getters do not touch the table and work
 * at any time.
 */
using UnityEngine;

public class DialogDictionary : MonoBehaviour {
	
	/// <summary>
	/// One row per line of the resource and eight columns. Row 0 (the header) and any malformed
	/// lines stay null.
	/// </summary>
	private static string[,] questions;

	// Use this for initialization
	void Start () {
		TextAsset bindata= Resources.Load<TextAsset>("QuestionsCSV");
		// Splits on '\n' only. Any '\r' left at line ends is removed from each field below.
		string[] rawData = bindata.text.Split("\n"[0]);
		questions = new string[rawData.Length,8];
        for(int i=1;i<rawData.Length;i++){
        	// The count limit of 8 means extra semicolons stay inside the last column. A line with
        	// fewer than eight fields is skipped and its row stays all null.
        	string[] row = rawData[i].Split(new char[] { ";"[0] }, 8);
        	if(row.Length != 8) continue;
        	for(int j=0;j<8;j++){
        		// Double quotes are removed completely, including any inside the text itself.
        		questions[i,j] = row[j].Replace("\"", string.Empty).Replace("\r", string.Empty);
        	}
        }
	}
	
	/// <summary>
	/// Each getter below follows the same three-way test. lang is compared with Equals, so a null
	/// lang throws, and "en" in lower case falls through to German.
	/// </summary>
	public static string GetWelcome(string lang){
        if (lang.Equals("EN"))
            return "Welcome to bicycle world! Please enter your name";
        else if (lang.Equals("AR"))
            return "";
        else return "Welkommen in der Fahrradwelt! Bitte trage deine Name ein";
    }
    public static string GetGo(string lang)
    {
        if (lang.Equals("EN"))
            return "GO!";
        else if (lang.Equals("AR"))
            return "";
        else return "LOS!";
    }
    public static string GetExit(string lang)
    {
        if (lang.Equals("EN"))
            return "Quit";
        else if (lang.Equals("AR"))
            return "";
        else return "Beenden";
    }
    public static string GetLoading(string lang)
    {
        if (lang.Equals("EN"))
            return "Loading... (Please wait)";
        else if (lang.Equals("AR"))
            return "";
        else return "Ladt... (Bitte warten)";
    }
    public static string GetBack(string lang)
    {
        if (lang.Equals("EN"))
            return "Back";
        else if (lang.Equals("AR"))
            return "";
        else return "Zurück";
    }
    public static string GetPlay(string lang)
    {
        if (lang.Equals("EN"))
            return "Play";
        else if (lang.Equals("AR"))
            return "";
        else return "Spielen";
    }
    public static string GetRegister(string lang)
    {
        if (lang.Equals("EN"))
            return "Register";
        else if (lang.Equals("AR"))
            return "";
        else return "Anmelden";
    }
    public static string GetMe(string lang)
    {
        if (lang.Equals("EN"))
            return "Me";
        else if (lang.Equals("AR"))
            return "";
        else return "Ich";
    }
    public static string GetCar(string lang)
    {
        if (lang.Equals("EN"))
            return "Car";
        else if (lang.Equals("AR"))
            return "";
        else return "Auto";
    }
    /// <summary>
    /// The {0} placeholder is meant to be filled with string.Format and the player name. The same
    /// holds for GetInvalidPin and GetRegisterName.
    /// </summary>
    public static string GetNameExists(string lang)
    {
        if (lang.Equals("EN"))
            return "This user name exists. If you are {0}, please enter your PIN";
        else if (lang.Equals("AR"))
            return "";
        else return "Diese Name ist bereits registriert. Wenn do {0} bist, bitte trage deine PIN ein";
    }
    public static string GetInvalidPin(string lang)
    {
        if (lang.Equals("EN"))
            return "Invalid PIN for {0}, please try again";
        else if (lang.Equals("AR"))
            return "";
        else return "Falsche PIN für {0}, bitte nochmals versuchen oder neu registrieren";
    }
    public static string GetRegisterName(string lang)
    {
        if (lang.Equals("EN"))
            return "Welcome {0}! It seems this is your first name here. Select a 4-digit PIN";
        else if (lang.Equals("AR"))
            return "";
        else return "Welkommen {0}! Wiel Du hier zum erstmal bist, solst Du ein 4 Ziffern PIN wählen und eintragen";
    }
    public static string GetYourName(string lang)
    {
        if (lang.Equals("EN"))
            return "Your name";
        else if (lang.Equals("AR"))
            return "";
        else return "Deine Name";
    }
    public static string GetMyEvaluation(string lang)
    {
        if (lang.Equals("EN"))
            return "My evaluation";
        else if (lang.Equals("AR"))
            return "";
        else return "Meine Auswertung";
    }
    public static string GetNext(string lang)
    {
        if (lang.Equals("EN"))
            return "Next >>";
        else if (lang.Equals("AR"))
            return "";
        else return "Weiter >>";
    }
    public static string GetToMainMenu(string lang)
    {
        if (lang.Equals("EN"))
            return "<< To main menu";
        else if (lang.Equals("AR"))
            return "";
        else return "<< Zur Hauptmenu";
    }
    public static string GetTryAgain(string lang)
    {
        if (lang.Equals("EN"))
            return "Try Again >>";
        else if (lang.Equals("AR"))
            return "";
        else return "Nochmals versuchen >>";
    }
    public static string GetConnectionProblem(string lang)
    {
        if (lang.Equals("EN"))
            return "Connection problem !!!";
        else if (lang.Equals("AR"))
            return "";
        else return "Verbindungsproblem !!!";
    }
    public static string GetIDK(string lang)
    {
        if (lang.Equals("EN"))
            return "I don't know";
        else if (lang.Equals("AR"))
            return "";
        else return "Keine Ahnung";
    }
    /// <summary>
    /// Finds the first row whose column 0 equals situation and column 1 equals lang, and returns
    /// column 2. "AR" is refused for every row, so it always yields null, as does an unknown pair.
    /// </summary>
    public static string GetQuestion(string lang, string situation){
    	for(int i=1;i<questions.GetLength(0);i++){
    		//hack for the lack of diamond question marks for ar
    		if(situation.Equals(questions[i,0]) && lang.Equals(questions[i,1]) && !lang.Equals("AR"))
    			return questions[i,2];
    	}
    	return null;
    }
    /// <summary>
    /// Same lookup as GetQuestion, reading column 3. The next two getters read columns 4 and 5.
    /// </summary>
    public static string GetWrong1(string lang, string situation){
    	for(int i=1;i<questions.GetLength(0);i++){
    		//hack for the lack of diamond question marks for ar
    		if(situation.Equals(questions[i,0]) && lang.Equals(questions[i,1]) && !lang.Equals("AR"))
    			return questions[i,3];
    	}
    	return null;
    }
    public static string GetWrong2(string lang, string situation){
    	for(int i=1;i<questions.GetLength(0);i++){
    		//hack for the lack of diamond question marks for ar
    		if(situation.Equals(questions[i,0]) && lang.Equals(questions[i,1]) && !lang.Equals("AR"))
    			return questions[i,4];
    	}
    	return null;
    }
    public static string GetWrong3(string lang, string situation){
    	for(int i=1;i<questions.GetLength(0);i++){
    		//hack for the lack of diamond question marks for ar
    		if(situation.Equals(questions[i,0]) && lang.Equals(questions[i,1]) && !lang.Equals("AR"))
    			return questions[i,5];
    	}
    	return null;
    }
    /// <summary>
    /// The correct answer sits in column 6. Column 7 is loaded but not read by any getter here.
    /// </summary>
    public static string GetCorrect(string lang, string situation){
    	for(int i=1;i<questions.GetLength(0);i++){
    		//hack for the lack of diamond question marks for ar
    		if(situation.Equals(questions[i,0]) && lang.Equals(questions[i,1]) && !lang.Equals("AR"))
    			return questions[i,6];
    	}
    	return null;
    }
    
}
