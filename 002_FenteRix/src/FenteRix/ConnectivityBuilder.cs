/*
 * Keeps two lookup tables used to wire Plant 3D objects together: one maps a group ID string to a
 * drawing object ID, the other maps an object ID to a joint record. A joint record gets its two
 * component IDs from the CID1 and CID2 properties of the AT_JNT_DATA xdata on a decode group.
 * Callers fill the tables with AddMapping and AddJoint, then read Joints and resolve component IDs
 * with GetP3DID. Both adders keep the first entry for a key and ignore later ones.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;


namespace FenteRix
{
    /// <summary>
    /// Holds the two component IDs a joint connects, the joint type and the object ID the joint is
    /// stored under.
    /// </summary>
    public class JointData
    {
        private ObjectId mP3DID;
        private string mCID1;
        private string mCID2;
        private string mJointType;
        public JointData(string cID1, string cID2, string jointTyp, ObjectId oP3DID)
        {
            mCID1 = cID1;
            mCID2 = cID2;
            mJointType = jointTyp;
            mP3DID=oP3DID;
        }
        public string CID1
        {
            get { return mCID1; }
        }
        public string CID2
        {
            get { return mCID2; }
        }
        public string JType
        { 
            get { return mJointType; }
        }
    }

    public class ConnectivityBuilder
    {
        private Dictionary<String, ObjectId> mCompMapping;
        private Dictionary<ObjectId, JointData> mJoints;
        public ConnectivityBuilder()
        {
            mCompMapping = new Dictionary<string, ObjectId>();
            mJoints = new Dictionary<ObjectId, JointData>();
        }

        /// <summary>
        /// A repeated group ID leaves the first object ID in place, so callers must register the
        /// correct mapping first.
        /// </summary>
        public void AddMapping(string grpID, ObjectId oP3DID)
        {
            if(!mCompMapping.ContainsKey(grpID))
            {
                mCompMapping.Add(grpID, oP3DID);
            }
        }

        /// <summary>
        /// The xdata is read only when the object ID is new; a repeated call with another group or
        /// joint type changes nothing.
        /// </summary>
        public void AddJoint(SR_CompGroup decGrp, ObjectId oP3DID, string jointType)
        {
            if(!mJoints.ContainsKey(oP3DID))
            {
                TypedValue[] tvarr = decGrp.XData;
                string cID1 = (string)Plant3DParts.ReadxDataProperty(tvarr, "AT_JNT_DATA", "CID1");
                string cID2 = (string)Plant3DParts.ReadxDataProperty(tvarr, "AT_JNT_DATA", "CID2");

                mJoints.Add(oP3DID, new JointData(cID1, cID2, jointType, oP3DID));
            }
        }

        /// <summary>
        /// Returns the live dictionary, so callers that change it change the builder's state.
        /// </summary>
        public Dictionary<ObjectId, JointData> Joints
        {
            get
            {
                return mJoints;
            }
        }

        /// <summary>
        /// Returns ObjectId.Null for an unknown group name instead of throwing, so callers must
        /// test for Null.
        /// </summary>
        public ObjectId GetP3DID(string grpName)
        { 
            ObjectId oID;
            if(mCompMapping.TryGetValue(grpName, out oID))
            {
                return oID;
            }
            return ObjectId.Null;
        }
    } 
}
