/*
 * Assigns each survey row to a server whose component loading mode is SURVEY, rotating through
 * those servers in turn. Dispatch counts the surveys to report percentage progress, reads survey
 * ids in ascending order and takes the next server from GetNextServer for each. It queues one
 * UPDATE per survey and executes the batch only after every row is read.
 */
using System;
using System.Collections.Generic;
using SyvonixExchange;
using SyvonixDAL;
using System.Data;
using SyvonixCommon;

namespace RenteVia
{
    public class SurveysDispatcher
    {
        /// <summary>
        /// Kept between calls, so each call resumes after the last server returned.
        /// </summary>
        private IEnumerator<IServer> m_ServerEnum = null;

        public event Progress OnProgress = delegate(int e) { };

        public SurveysDispatcher()
        {
        }

        private IServer GetNextServer()
        {
            if (m_ServerEnum == null)
            {
                IServerCollection serverCollection = SyvonixExchange.ServerFactory.GetRootServerCollection();
                m_ServerEnum = serverCollection.GetEnumerator();
            }

            while (m_ServerEnum.MoveNext())
            {
                if (m_ServerEnum.Current.SyvonixVistaServer.LoadingMode == eComponentLoadingMode.SURVEY)
                    return m_ServerEnum.Current;
            }
            
            // The rest of the list held no survey server, so the scan restarts from the top. A
            // full pass that still finds none returns null.
            m_ServerEnum.Reset();

            while (m_ServerEnum.MoveNext())
            {
                if (m_ServerEnum.Current.SyvonixVistaServer.LoadingMode == eComponentLoadingMode.SURVEY)
                    return m_ServerEnum.Current;
            }

            return null;
        }

        public void Dispatch()
        {
            Query qr = QueryFactory.GetQuery();

            string strCountSurveys = "SELECT Count(SurveyId) AS CountOfSurveys FROM AV_Surveys";
            IDataReader dr = qr.GetReader(strCountSurveys);

            int totalSurveyCount = 0;

            if (dr.Read())
            {
                totalSurveyCount = Convert.ToInt32(dr["CountOfSurveys"].ToString());
            }

            dr.Close();

            string strSurveys = "SELECT SurveyId FROM AV_Surveys Order by SurveyId";

            dr = qr.GetReader(strSurveys);

            QueryTransaction trans = new QueryTransaction();
            int currentSurveyCount = 0;
            
            while (dr.Read())
            {
                ++currentSurveyCount;

                // The percentage of rows handled so far, for example 3 of 4 surveys gives 75.
                OnProgress((int)((float)currentSurveyCount / totalSurveyCount * 100));

                IServer server = GetNextServer();

                // With no survey server, this returns before the transaction runs, so no survey is
                // reassigned.
                if (server == null)
                {
                    dr.Close();
                    return;
                }

                string strSQL = string.Format("UPDATE [AV_Surveys] SET [ServerId]={0} WHERE [SurveyId]={1}", server.Id, dr["SurveyId"].ToString());

                trans.Add(strSQL);
            }

            dr.Close();

            qr.Execute(trans);
        }
    }
}
