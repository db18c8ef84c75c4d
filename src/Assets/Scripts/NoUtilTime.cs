/*
 * Holds a duration split into hours, minutes, seconds and three decimal digits, and converts
 * between that form and seconds as a float. GetFloat and GetTime are inverses up to float
 * rounding, and Log prints the fields in order.
 */
using UnityEngine;

public class NoUtilTime
{
    public  int                 mHours                  = 0;
    public  int				    mMinutes                = 0;
    public  int				    mSeconds                = 0;
    public  int                 mTenths				    = 0;
    public  int                 mHundreths			    = 0;
    public  int                 mThousanths			    = 0;

    public NoUtilTime           ( int inHours, int inMinutes, int inSeconds, int inTenths, int inHundreths, int inThousanths )
    {
        mHours			= inHours;
        mMinutes		= inMinutes;
        mSeconds		= inSeconds;
        mTenths			= inTenths;
        mHundreths		= inHundreths;
        mThousanths		= inThousanths;
    }

    /// <summary>
    /// Weights each field by its length in seconds; fields are not range-checked, so 90 minutes
    /// simply adds 5400.
    /// </summary>
    static  public  float       GetFloat                                    ( NoUtilTime inTime )
    {
        float   val = 0f;
        val += inTime.mHours*3600;
        val += inTime.mMinutes*60;
        val += inTime.mSeconds;
        val += inTime.mTenths*0.1f;
        val += inTime.mHundreths*0.01f;
        val += inTime.mThousanths*0.001f;
        return	val;
    }

    /// <summary>
    /// Each unit is taken by truncating division and then removed from the remainder; 65.25 gives 1
    /// minute, 5 seconds, 2 tenths, 5 hundredths and 0 thousandths.
    /// </summary>
    static  public  NoUtilTime  GetTime						( float inSeconds )
    {
        NoUtilTime t = new NoUtilTime(  	0,		// hours
                                            0,		// minutes
                                            0, 		// seconds
                                            0, 		// tenths
                                            0, 		// hundreths
                                            0 ); 	// thousanths
        inSeconds				   += 0.0005f; // to the nearest thousandth, so a float just below a digit keeps it
        t.mHours          = (int)(inSeconds/3600);
        inSeconds				   -= t.mHours*3600;
        t.mMinutes          = (int)(inSeconds/60);
        inSeconds				   -= t.mMinutes*60;
        t.mSeconds          = (int)(inSeconds);
        inSeconds				   -= t.mSeconds;
        t.mTenths		= (int)(inSeconds/0.1f);
        inSeconds				   -= t.mTenths*0.1f;
        t.mHundreths	= (int)(inSeconds/0.01f);
        inSeconds				   -= t.mHundreths*0.01f;
        t.mThousanths	= (int)(inSeconds/0.001f);
        inSeconds				   -= t.mThousanths*0.001f;
        return t;
    }

    static  public  void        Log                                         ( NoUtilTime inTime )
    {
        // The labels H and T each appear twice, so only their position tells hours from hundredths
        // and tenths from thousandths.
        NoDebug.Log(	"H:"+inTime.mHours,"M:"+inTime.mMinutes,
                        "S:"+inTime.mSeconds,"T:"+inTime.mTenths,"H:"+inTime.mHundreths,
                        "T:"+inTime.mThousanths );
    }
}
