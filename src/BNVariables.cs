/*
 * Bindings between BN nodes and table fields: XmlSerializer saves the field names, while the node,
 * table and field indexes are runtime-only ([XmlIgnore]). Initialise must run before anything
 * else, since it stores the node and table and looks up the field indexes. EnterData reads one row
 * and enters it into the node as evidence, returning false when the row has no usable value so the
 * caller can skip it; UpdateData writes the node's beliefs back into the row. The base class does
 * nothing in either, and BNContinuousVar writes nothing back.
 */
using System;
using System.Xml.Serialization;
using ESRI.ArcGIS.Geodatabase;

namespace BNClassify {
	//
	//  Base class for the BN Classifiers, handles common Genie variable functions
	//
    public class BNVar {
    	public string name = "";
	
		[ XmlIgnore ]
		public BNodeDll cl_bn = null;
		[ XmlIgnore ]
		public ITable cl_tab = null;
	
        /// <summary>
        /// Only drops the references; nothing native is freed here.
        /// </summary>
        ~BNVar() {
			cl_bn = null;
			cl_tab = null;
        }
        
        /// <summary>
        /// Tests the argument, not the name field; the first failed rule sets message and returns
        /// false, e.g. "a b.c" fails on the space.
        /// </summary>
        public bool ValidName( string name, ref string message ) {
			if( name == "" ) {
				message = "Names cannot be blank...";
				return false;
			}
			if( name.IndexOf( " " ) != -1 ) {
				message = "Names cannot have spaces...";
				return false;
			}
			if( name.IndexOf( "." ) != -1 ) {
				message = "Names cannot contain '.'...";
				return false;
			}
			if( name.IndexOf( "-" ) != -1 ) {
				message = "Names cannot contain '-'...";
				return false;
			}
			message = "";
			return true;
        }
        
        public virtual void Initialise( BNodeDll bn, ITable tab )
        {
			cl_bn = bn;
			cl_tab = tab;
        }
        
        public virtual bool EnterData( IRow row )
        {
        	return false;
        }
        public virtual void UpdateData( IRow row )
        {
        }
    }
    
	//
	//  Discrete Variable discrete classifier
	//
    public class BNDiscreteVar: BNVar {
    	public string state = "";
    	public string certainty = "";
	
		[ XmlIgnore ]
		public int cl_state = -1;
		[ XmlIgnore ]
		public int cl_cert = -1;
		
        public override void Initialise( BNodeDll bn, ITable tab )
        {
			cl_bn = bn;
			cl_tab = tab;
			cl_state = tab.FindField( state );
			// The certainty field is optional; cl_cert stays -1 when none is named, which
			// UpdateData uses to skip writing it.
			if( certainty != "" )
				cl_cert = tab.FindField( certainty );
        }
        
        public override bool EnterData( IRow row )
        {
			object gstate = row.get_Value(cl_state);
			// A null, DBNull or empty state is no evidence, so the row is skipped.
			if( gstate == null || gstate == System.DBNull.Value || gstate.ToString() == "" )
				return false;
				
			if( certainty == "" ) {
				try {
					// A string goes in as a state name and an int or short as a value; any other
					// type, or a Netica error, throws and the row is skipped.
					cl_bn.EnterFinding( gstate );
				} catch {
					return false;
				}
			}else{
				object gcert = row.get_Value(cl_cert);
				// A missing certainty counts as 100 percent; the percentage is scaled to 0..1,
				// e.g. 75 becomes 0.75.
				if( gcert == null || gcert == System.DBNull.Value )
					gcert = 100;
				try {
					float fCert = Convert.ToSingle( Convert.ToDouble(gcert) / 100.0 );
					cl_bn.EnterFinding( gstate, fCert );
				} catch {
					return false;
				}
			}
			return true;
        }
        
        public override void UpdateData( IRow row )
        {
			// Picks the state with the highest belief; ties keep the lower index, and if every
			// belief is 0 state 0 is chosen.
			float maxp = 0;
			int cl_high = 0;
			float[] ptable = cl_bn.GetBeliefs();
			for( int i = 0; i < ptable.Length; i++ ) {
				if( ptable[i] > maxp ) {
					maxp = ptable[i];
					cl_high = i;
				}
			}
			// String fields get the state name, other fields the state index; certainty is written
			// as a percentage, e.g. belief 0.62 becomes 62.
			if( row.Fields.get_Field(cl_state).Type == esriFieldType.esriFieldTypeString)
				row.set_Value(cl_state, cl_bn.StateName(cl_high) );
			else
				row.set_Value(cl_state, cl_high );
			if( cl_cert >= 0 )
				row.set_Value(cl_cert, maxp*100 );
        }
    }

	//
	//  Discrete Variable continuous classifier
	//
    public class BNContinuousVar: BNVar {
    	public string value = "";
    	public string stddev = "";
	
		[ XmlIgnore ]
		public int cl_val = -1;
		[ XmlIgnore ]
		public int cl_sdev = -1;
		
        public override void Initialise( BNodeDll bn, ITable tab )
        {
			cl_bn = bn;
			cl_tab = tab;
			cl_val = tab.FindField( value );
			if( stddev != "" )
				cl_sdev = tab.FindField( stddev );
        }
        
        public override bool EnterData( IRow row )
        {
			object gvalue = row.get_Value(cl_val);
			if( gvalue == null || gvalue == System.DBNull.Value )
				return false;
				
			// With no stddev field, or a null stddev in this row, the value goes in as an exact
			// finding; otherwise it sets a normal distribution with that mean and deviation.
			if( stddev == "" ) {
				try {
					cl_bn.EnterValue(Convert.ToDouble(gvalue));
				} catch {
					return false;
				}
			}else{
				object gstddev = row.get_Value(cl_sdev);
				if( gstddev == null || gstddev == System.DBNull.Value ) {
					try {
						cl_bn.EnterValue(Convert.ToDouble(gvalue));
					} catch {
						return false;
					}
				}else{
					try {
						cl_bn.EnterExpectedValue(Convert.ToDouble(gvalue),Convert.ToDouble(gstddev));
					} catch {
						return false;
					}
				}
			}
			return true;
        }
    }

	//
	//	Deterministic Variable attribute classifier
	//
    public class BNAttrPercent: BNVar {
    	/// <summary>
    	/// One field per node state, in state order, so UpdateData writes state k to field k.
    	/// </summary>
    	public string[] percentfield;
    	
		[ XmlIgnore ]
		public int[] cl_pctfld;
		
        public override void Initialise( BNodeDll bn, ITable tab )
        {
			cl_bn = bn;
			cl_tab = tab;
			cl_pctfld = new int[percentfield.Length];
			for( int i = 0; i < percentfield.Length; i++ )
				cl_pctfld[i] = tab.FindField( percentfield[i] );
        }
        
        public override bool EnterData( IRow row )
        {
			// Any empty field, or percentages that sum to zero, skip the row; values are then
			// normalised to sum to 1, e.g. 20, 30, 50 gives 0.2, 0.3, 0.5.
			float[] cl_pct = new float[cl_pctfld.Length];
			float tpct = 0;
			for( int k = 0; k < cl_pctfld.Length; k++ ) {
				object gval = row.get_Value(cl_pctfld[k]);
				if( gval == null || gval == System.DBNull.Value || gval.ToString() == "")
					return false;
				// A value Convert.ToSingle cannot read throws out of EnterData rather than
				// returning false.
				cl_pct[k] = Convert.ToSingle(gval);
				tpct += cl_pct[k];
			}
			if( tpct == 0 )
				return false;
			float[] dpcts = new float[cl_pctfld.Length];
			for( int k = 0; k < cl_pctfld.Length; k++ )
				dpcts[k] = cl_pct[k] / tpct;

			// A root node takes them as its distribution; a node with parents as a likelihood
			// finding, so its table, and so its link to its parents, stay.
			if( cl_bn.Parents.Count == 0 )
				cl_bn.SetProbs( null, dpcts );
			else
				cl_bn.EnterLikelihood( dpcts );
        	return true;
        }
        
        /// <summary>
        /// Each state's belief goes back as a rounded percentage, e.g. 0.337 becomes 34, so the
        /// fields need not sum to exactly 100; each GetBelief call fetches all the beliefs again.
        /// </summary>
        public override void UpdateData( IRow row )
        {
			for( int k = 0; k < cl_pctfld.Length; k++ ) {
				float cldp = cl_bn.GetBelief(k);
				row.set_Value(cl_pctfld[k], Math.Round(cldp*100) );
			}
        }
    }
}
