/*
 * P/Invoke wrappers over the Netica DLL in three layers: BNeticaDll owns the native environment,
 * BNetDll a loaded net and BNodeDll one node handle in that net. One environment is created on
 * first use and shared by every BNetDll through a static field. Its error queue is how failures
 * are reported: most wrapper calls check it through BNetDll.CheckError afterwards and turn any
 * error into an exception. BNodeDll keeps only a raw node pointer and its net wrapper, so node
 * objects depend on that net not having been closed or reopened. Calls that enter evidence or set
 * a table retract the node's previous findings first, so each entry replaces, rather than adds to,
 * earlier evidence on that node.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace BNClassify
{
    //
    // BNeticaDll is the environment for the Netica DLL
    //
    public class BNeticaDll
    {
        [DllImport("Netica.dll")]
        public static extern IntPtr NewNeticaEnviron_ns([MarshalAs(UnmanagedType.LPStr)] StringBuilder lic, IntPtr env, string locn);
        [DllImport("Netica.dll")]
        public static extern int InitNetica2_bn(IntPtr env, [MarshalAs(UnmanagedType.LPStr)] StringBuilder mesg);
        [DllImport("Netica.dll")]
        public static extern int CloseNetica_bn(IntPtr env, [MarshalAs(UnmanagedType.LPStr)] StringBuilder mesg);

        /// <summary>
        /// Zero until the constructor obtains a handle; it stays Zero if creating the environment
        /// threw.
        /// </summary>
        internal IntPtr _env = IntPtr.Zero;

        public BNeticaDll()
        {
            // Any failure, including a missing DLL or a negative status from InitNetica2_bn, is
            // reported only by a message box; the object is still built, with _env either Zero or
            // an environment that failed to start.
            try
            {
                StringBuilder msg = new StringBuilder("NETICA_LICENSE_PLACEHOLDER");
                _env = NewNeticaEnviron_ns( msg, IntPtr.Zero, null);
                // This buffer receives the message that becomes the exception text on a failed
                // start.
                StringBuilder mesg = new StringBuilder(256);
                int status = InitNetica2_bn( _env, mesg);
                if (status < 0)
                    throw new Exception(mesg.ToString());
            }
            catch
            {
                MessageBox.Show("Unable to run Netica - BN Classify not installed correctly", "BN Classification Extension", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        /// <summary>
        /// Closes the environment when collected, if one was made; a finalizer may not throw, so a
        /// failure to close is not raised.
        /// </summary>
        ~BNeticaDll()
        {
            if (_env == IntPtr.Zero)
                return;
            StringBuilder mesg = new StringBuilder(256);
            CloseNetica_bn( _env, mesg );
        }
    };

    //
    // BNetDLL encapsulates the netica .n? file name 
    //
    public class BNetDll
    {
        [DllImport("Netica.dll")]
        public static extern IntPtr NewFileStream_ns([MarshalAs(UnmanagedType.LPStr)] StringBuilder filename, IntPtr env, int access );
        [DllImport("Netica.dll")]
        public static extern void DeleteStream_ns(IntPtr file);
        [DllImport("Netica.dll")]
        public static extern IntPtr ReadNet_bn(IntPtr file, int visual);
        [DllImport("Netica.dll")]
        public static extern int DeleteNet_bn(IntPtr net);
        [DllImport("Netica.dll")]
        public static extern void WriteNet_bn(IntPtr net, IntPtr file);

        [DllImport("Netica.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr GetNetName_bn(IntPtr net);
        [DllImport("Netica.dll")]
        public static extern int SetNetAutoUpdate_bn(IntPtr net, int autoupdate);
        [DllImport("Netica.dll")]
        public static extern void CompileNet_bn(IntPtr net);
        [DllImport("Netica.dll")]
        public static extern void RetractNetFindings_bn(IntPtr net);
        [DllImport("Netica.dll")]
        public static extern IntPtr GetNodeNamed_bn([MarshalAs(UnmanagedType.LPStr)] StringBuilder name, IntPtr net);
        [DllImport("Netica.dll")]
        public static extern IntPtr GetNetNodes_bn(IntPtr net);
        [DllImport("Netica.dll")]
        public static extern IntPtr NthNode_bn(IntPtr nodes, int index);
        [DllImport("Netica.dll")]
        public static extern int LengthNodeList_bn(IntPtr nodes);
        [DllImport("Netica.dll")]
        public static extern void ClearErrors_ns(IntPtr env, int severity);
        [DllImport("Netica.dll")]
        public static extern IntPtr GetError_ns(IntPtr env, int severity, IntPtr after);
        [DllImport("Netica.dll", CharSet = CharSet.Ansi)]
        private static extern IntPtr ErrorMessage_ns(IntPtr error);

        /// <summary>
        /// Shared by every net; made by the first BNetDll constructor and never replaced, so a
        /// start that failed is not tried again.
        /// </summary>
        static BNeticaDll _netica_dll = null;

        private IntPtr _net = IntPtr.Zero;

        public BNetDll()
        {
			if( _netica_dll == null )
	            _netica_dll = new BNeticaDll();
            // Clears errors left in the shared environment so the first CheckError for this net
            // sees only its own; every error call here uses the same severity argument 5, so
            // clearing, reading and checking all work at one level.
            ClearErrors_ns(_netica_dll._env, 5);
        }
        /// <summary>
        /// Frees the native net if still open. A finalizer may not throw, and the errors pending in
        /// the shared environment belong to the calls that check them, so they are left alone.
        /// </summary>
        ~BNetDll()
        {
            if (_net != IntPtr.Zero)
                DeleteNet_bn(_net);
            _net = IntPtr.Zero;
        }

        public void Open(string name)
        {
            // Open the BN file, in place of any net this object holds
            Close();
            StringBuilder filename = new StringBuilder(name);
            // The stream handle is passed straight to ReadNet_bn and deleted after it; errors
            // show up through CheckError, not the return value.
            IntPtr file = NewFileStream_ns(filename, _netica_dll._env, 0);
            _net = ReadNet_bn(file, 0);
            DeleteStream_ns(file);
            string errmsg;
            // On error the stream has already been freed; any pointer ReadNet_bn returned stays in
            // _net, where Close or the finalizer frees it.
            if (CheckError(out errmsg))
                throw new Exception(errmsg);
        }
        public void Close()
        {
            // Close the BN file
            if (_net == IntPtr.Zero)
                return;
            DeleteNet_bn(_net);
            _net = IntPtr.Zero;
        }

        public void SaveAs(string filename)
        {
            // Save the BN to a file
            StringBuilder file = new StringBuilder(filename);
            // Uses the same access argument as Open; a write failure shows up through CheckError
            // and is thrown after the stream is freed.
            IntPtr fp = NewFileStream_ns(file, _netica_dll._env, 0);
            WriteNet_bn(_net, fp);
            DeleteStream_ns(fp);
            string errmsg;
            if (CheckError(out errmsg))
                throw new Exception(errmsg);
        }

        public string Name 
        {
            get{
				// PtrToStringAnsi copies the text, so the native pointer is not kept.
				IntPtr name = GetNetName_bn(_net);
				return Marshal.PtrToStringAnsi(name);
            }
        }

        public BNodeDll GetNode( string name )
        { 
        	// Returns null when no net is open and throws for an unknown name; otherwise the
        	// pointer is wrapped and the node itself is not copied.
        	if( _net == IntPtr.Zero )
        	    return null;
            StringBuilder str = new StringBuilder(name);
            IntPtr node = GetNodeNamed_bn(str, _net);
            if( node == IntPtr.Zero )
            	throw new Exception("GetNode: There is no node named " + name);
            return new BNodeDll(this, node);
        }

        public void AutoUpdate(bool auto)
        {
        	// Errors from this call are cleared rather than checked, so nothing is thrown here.
        	SetNetAutoUpdate_bn( _net, auto ? 1 : 0 );
            ClearErrors();
        }

        public void Compile()
        {
        	// Stop Netica.dll from messing up - must give default probs to parentless nodes
			IntPtr nodes = GetNetNodes_bn(_net);
			int num = LengthNodeList_bn(nodes);
			// Each root node with no table, or marked deterministic, gets a uniform distribution
			// before compiling, e.g. 4 states give 0.25 each; root nodes that have a table keep
			// it.
			for( int i = 0; i < num ; i++ ) {
				IntPtr node = NthNode_bn(nodes, i);
				BNodeDll bnode = new BNodeDll( this, node );
				IList<BNodeDll> par = bnode.Parents;
				if( par == null || par.Count == 0 ) {
					bool complete;
					if( !bnode.HasTable(out complete) || bnode.IsDeterministic ) {
						int levels = bnode.NumberStates;
						float[] probs = new float[levels];
						for( int j = 0; j < levels; j++ )
							probs[j] = Convert.ToSingle( 1.0 / levels );
						bnode.SetProbs( null, probs );
					}
				}
			}
            // An error recorded by the compile is thrown through CheckError.
            CompileNet_bn(_net);
            string errmsg;
            if (CheckError(out errmsg))
                throw new Exception(errmsg);
        }
        /// <summary>
        /// Retracts every finding in the net; errors are not checked here.
        /// </summary>
        public void RetractFindings()
        {
            RetractNetFindings_bn(_net);
        }
        public bool CheckError(out string message)
        {
            message = "";
			// Reads one pending error, from the front of the queue since after is Zero, then
			// clears every error at that severity; with none pending it returns false and an empty
			// message.
			IntPtr err = GetError_ns(_netica_dll._env, 5, IntPtr.Zero);
			if( err == IntPtr.Zero )
				return false;
			IntPtr errmsg = ErrorMessage_ns(err);
			message = Marshal.PtrToStringAnsi(errmsg);
			ClearErrors_ns( _netica_dll._env, 5 );
			return true;
        }
        public void ClearErrors()
        {
            ClearErrors_ns(_netica_dll._env, 5);
        }

        public IList<BNodeDll> Nodes
        {
        	get { 
	        	if( _net == IntPtr.Zero )
    	    		return null;
            	// A new list of new wrappers is built on each access, and the list length is read
            	// again on every pass of the loop.
            	IList<BNodeDll> nodes = new List<BNodeDll>();
				IntPtr node_list = GetNetNodes_bn(_net);
				for( int i = 0; i < LengthNodeList_bn(node_list); i++ )
					nodes.Add(new BNodeDll(this, NthNode_bn(node_list, i)));
				return nodes;
			}
		}
    }

    //
    // BNodeDll handles access to the underlying node 
    //
    public class BNodeDll
    {
        [DllImport("Netica.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr GetNodeName_bn(IntPtr node);
        [DllImport("Netica.dll")]
        public static extern int GetNodeNumberStates_bn(IntPtr node);
        [DllImport("Netica.dll")]
        public static extern int GetStateNamed_bn([MarshalAs(UnmanagedType.LPStr)] StringBuilder state_name, IntPtr node);
        [DllImport("Netica.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr GetNodeStateName_bn(IntPtr node, int state);
        [DllImport("Netica.dll")]
        public static extern int GetNodeType_bn(IntPtr node);
        [DllImport("Netica.dll")]
        public static extern int GetNodeKind_bn(IntPtr node);
        [DllImport("Netica.dll")]
        public static extern char IsNodeDeterministic_bn(IntPtr node);
        [DllImport("Netica.dll")]
        public static extern void RetractNodeFindings_bn(IntPtr node);
        [DllImport("Netica.dll")]
        public static extern void EnterFinding_bn(IntPtr node, int state);
        [DllImport("Netica.dll")]
        public static extern void EnterNodeLikelihood_bn(IntPtr node, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.R4)] float[] likelihood);
        [DllImport("Netica.dll")]
        public static extern void EnterNodeValue_bn(IntPtr node, [MarshalAs(UnmanagedType.R8)] double value);
        [DllImport("Netica.dll")]
        public static extern IntPtr GetNodeLevels_bn(IntPtr node);
        [DllImport("Netica.dll")]
        public static extern IntPtr GetNodeBeliefs_bn(IntPtr node);
        [DllImport("Netica.dll")]
        public static extern char HasNodeTable_bn(IntPtr node, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1)] char[] complete);
        [DllImport("Netica.dll")]
        public static extern void SetNodeProbs_bn(IntPtr node, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4)] int[] parent_states, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.R4)] float[] probs);
        [DllImport("Netica.dll")]
        public static extern IntPtr GetNodeProbs_bn(IntPtr node, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4)] int[] parent_states);
        [DllImport("Netica.dll")]
        public static extern void SetNodeEquation_bn(IntPtr node, [MarshalAs(UnmanagedType.LPStr)] StringBuilder eqn);
        [DllImport("Netica.dll")]
        public static extern void EquationToTable_bn(IntPtr node, int num_samples, char samp_unc, char add_exist);
        [DllImport("Netica.dll")]
        public static extern double GetNodeExpectedValue_bn(IntPtr node, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.R8)] double[] stddev, IntPtr x3, IntPtr x4);
        [DllImport("Netica.dll")]
        public static extern IntPtr GetNodeParents_bn(IntPtr node);
        [DllImport("Netica.dll")]
        public static extern IntPtr NthNode_bn(IntPtr nodes, int index);
        [DllImport("Netica.dll")]
        public static extern int LengthNodeList_bn(IntPtr nodes);

        private IntPtr _node = IntPtr.Zero;
        private BNetDll _net = null;

        /// <summary>
        /// The pointer is not checked; the net wrapper supplies the shared error queue that
        /// CheckError reads.
        /// </summary>
        public BNodeDll(BNetDll net, IntPtr n)
        {
            _net = net;
            _node = n;
        }
        
        public string Name 
        { 
        	get { 
            	IntPtr name = GetNodeName_bn(_node);
            	return Marshal.PtrToStringAnsi(name);
        	}
        }
        public NodeKind Kind
        {
			// The native codes are cast straight to NodeKind and NodeType, so those enums must
			// follow the DLL's numbering.
			get { return (NodeKind)GetNodeKind_bn(_node); }
        }
        public NodeType Type
        {
			get { return (NodeType)GetNodeType_bn(_node); }
        }

        public bool IsDeterministic
        { 
        	// Any nonzero char from the DLL means true.
        	get { return IsNodeDeterministic_bn(_node) != 0; }
        }
        
        public void RetractFindings()
        {
            RetractNodeFindings_bn(_node);
        }
        public int NumberStates
        {
            // A wrapper with no node pointer reports 0 states without calling the DLL.
            get{ if( _node == IntPtr.Zero ) return 0; else return GetNodeNumberStates_bn(_node); }
        }

        public void EnterFinding( string state_name )
        {
            RetractFindings();
            StringBuilder statname = new StringBuilder(state_name);
            // The state index is not checked here, unlike GetBelief(string); an error the DLL
            // records is thrown by CheckError.
            int state = GetStateNamed_bn(statname, _node);
            EnterFinding_bn(_node, state);
            string errmsg;
            if (_net.CheckError(out errmsg))
                throw new Exception(errmsg);
        }
        public void EnterFinding( object state )
        {
        	// Strings go in as state names, and int or short as a numeric value through
        	// EnterValue; any other type throws.
        	if( state is String )
        	    EnterFinding((string)state);
        	else if (state is int || state is short )
        	    EnterValue(Convert.ToDouble(state));
        	else
        	    throw new Exception("EnterFinding - Invalid argument");
        }
        
        /// <summary>
        /// Softens a hard finding: the found state keeps the certainty and the rest share the
        /// remainder, e.g. 0.8 over 5 states gives 0.05 each. These go in as a likelihood finding,
        /// so the node's table stays as it is.
        /// </summary>
        public void EnterFinding( object state, float certainty )
        {
        	EnterFinding(state);
        	int numStates = GetNodeNumberStates_bn(_node);
        	// With one state or none there is nothing to spread, so the hard finding is left in
        	// place.
        	if( numStates <= 1 )
        		return;
			float res = (1.0f - certainty)/(numStates-1);  
			float[] probs = GetBeliefs();			
        	for( int i = 0; i < numStates; i++ ) {
        		// The found state is the one whose belief after the hard finding is exactly 1; if
        		// none is, every state gets the remainder share.
        		if( probs[i] == 1.0f )
        			probs[i] = certainty;
        		else
        			probs[i] = res;
        	}
        	EnterLikelihood( probs );
        }

        /// <summary>
        /// Weighs each state by its likelihood, in place of any finding; the table stays as it is.
        /// </summary>
        public void EnterLikelihood( float[] likelihood )
        {
        	RetractFindings();
        	EnterNodeLikelihood_bn(_node, likelihood);
            string errmsg;
            if (_net.CheckError(out errmsg))
                throw new Exception(errmsg);
        }
        
        public void EnterValue( double value )
        {
        	RetractFindings();
        	EnterNodeValue_bn(_node, value );
            string errmsg;
            if (_net.CheckError(out errmsg))
                throw new Exception(errmsg);
        }
        public void EnterExpectedValue( double mean, double stddev )
        {
        	RetractFindings();
        	// The equation uses the node's own name and invariant-culture numbers, so a decimal
        	// comma never enters it; e.g. mean 2.5 and stddev 0.4 on node X give p(X) =
        	// NormalDist(X,2.5,0.4).
        	StringBuilder eqn = new StringBuilder( "p(" + Name + ") = NormalDist(" + Name + "," + mean.ToString(CultureInfo.InvariantCulture) + "," + stddev.ToString(CultureInfo.InvariantCulture) + ")");
			SetNodeEquation_bn(_node, eqn );
			char samp_unc = '\0', add_exist = '\0';
			// The node's table is rebuilt from that equation with a sample count of 100; unlike
			// the other evidence calls, this changes the table rather than entering a finding.
			EquationToTable_bn(_node, 100, samp_unc, add_exist);
            string errmsg;
            if (_net.CheckError(out errmsg))
                throw new Exception(errmsg);
        }
        public void GetExpectedValue( out double mean, out double stddev )
        {
        	// The standard deviation comes back through a one-element array; the two trailing
        	// pointers are passed as Zero.
        	double[] sigma = new double[1];
        	mean = GetNodeExpectedValue_bn(_node, sigma, IntPtr.Zero, IntPtr.Zero );
			stddev = sigma[0];            
            string errmsg;
            if (_net.CheckError(out errmsg))
                throw new Exception(errmsg);
        }

        public string StateName( int state )
        {
			IntPtr stateName = GetNodeStateName_bn( _node, state);
            return Marshal.PtrToStringAnsi(stateName);
        }

        public float GetBelief( int state )
        {
            float[] beliefs = GetBeliefs();
            // All beliefs are fetched on each call; an index outside 0 to the state count minus
            // one throws IndexOutOfRangeException.
            return beliefs[state];
        }

        public float GetBelief( string state_name )
        {
            StringBuilder statname = new StringBuilder(state_name);
            int state = GetStateNamed_bn(statname, _node);
            if (state < 0)
                throw new Exception("GetBelief: node " + Name + " has no state named " + state_name);
            return GetBelief(state);
        }

        public float[] GetBeliefs()
        {
            // Errors are checked before copying, so a failed call throws before Marshal.Copy; one
            // float is copied per state, e.g. 3 states copy 3 floats.
            IntPtr beliefs = GetNodeBeliefs_bn(_node);
            string errmsg;
            if (_net.CheckError(out errmsg))
                throw new Exception(errmsg);
            int num = GetNodeNumberStates_bn(_node);
            float[] dbeliefs = new float[num];
            Marshal.Copy(beliefs, dbeliefs, 0, num);
            return dbeliefs;
        }

        public bool HasTable( out bool complete )
        {
        	char[] comp = new char[1];
        	// The DLL writes the completeness flag into the one-element array; both results count
        	// as true only when they equal 1.
        	bool res =  HasNodeTable_bn( _node, comp ) == 1; 
        	complete = comp[0] == 1;
        	return res;
        }

        public void SetProbs( int[] parent_states, float[] probs )
        {
            // parent_states is null when callers here set the single row of a root node's table.
            RetractFindings();
            SetNodeProbs_bn(_node, parent_states, probs);
            string errmsg;
            if (_net.CheckError(out errmsg))
                throw new Exception(errmsg);
        }
        public float[] GetProbs( int[] parent_states )
        {
            // Errors are not checked here; the row for parent_states is copied, one float per
            // state.
            IntPtr pprobs = GetNodeProbs_bn(_node, parent_states);
            int num = GetNodeNumberStates_bn(_node);
            float[] probs = new float[num];
            Marshal.Copy(pprobs, probs, 0, num);
            return probs;
        }
        public IList<BNodeDll> Parents
        {
        	get{
	            IList<BNodeDll> parents = new List<BNodeDll>();
				// A new list is built on each access; callers here treat Count == 0 as a root
				// node.
				IntPtr node_list = GetNodeParents_bn(_node);
				for( int i = 0; i < LengthNodeList_bn(node_list); i++ )
					parents.Add(new BNodeDll(_net, NthNode_bn(node_list, i)));
				return parents;
			}
        }
   	}
}
