/*
 * Looks up damage effects by name. Each child sequence animation is indexed by its GameObject name
 * at Start. An empty name, or one not found, falls back to the assigned default damageAnim.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleboardEffects  : MonoBehaviour {
    public QualeniaSeqAnim damageAnim;
    public QualeniaSeqAnim healAnim;
    private Dictionary<string,QualeniaSeqAnim> mAnimMap = new Dictionary<string, QualeniaSeqAnim>();

    public void Start()
    {
		QualeniaSeqAnim[] anims = QualeniaAnimUtils.GetChildren<QualeniaSeqAnim>(gameObject);
		foreach( QualeniaSeqAnim a in anims)
		{
			// Dictionary.Add throws if a second child has the same name.
			mAnimMap.Add( a.gameObject.name, a);
		}
    }

	public QualeniaSeqAnim GetDamageAnim(string fx)
	{
        com.belvaro.QualeniaLogger.Log( "[BattleboardEffects] [GetDamageAnim] fx = " +fx );
		if( string.IsNullOrEmpty( fx ) )
		{
			return damageAnim;
		}
		QualeniaSeqAnim foundAnim = null;
		if( mAnimMap.TryGetValue( fx,out foundAnim))
		{
			return foundAnim;
		}
        return damageAnim;
    }
}
