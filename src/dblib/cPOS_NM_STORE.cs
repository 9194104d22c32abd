namespace dblib
{
    // A store record: the code NO_STORE and the name NM_STORE of dbo.POS_storedat.
    public class cPOS_NM_STORE
    {
        public string MsgId;
        public string NO_STORE;
        public string NM_STORE;
        public string KEY_TEXT;
    }
}
