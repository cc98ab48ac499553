// Stands in for the TabTale rewarded-ads service and its signals: an ad is ready and counts as watched.
using System.Collections;
using strange.extensions.signal.impl;
using TabTale.Plugins.PSDK;
using UnityEngine;

namespace TabTale
{
    public enum GameElementType
    {
        State
    }

    public class GameElementData
    {
        public GameElementType type;
        public string key;
        public int value;

        public GameElementData(GameElementType type, string key, int value = 0)
        {
            this.type = type;
            this.key = key;
            this.value = value;
        }
    }

    public class RequestRewardedAdsSignal : Signal<GameElementData>
    {
    }

    public class RewardedAdResultSignal : Signal<bool, GameElementData>
    {
    }

    public class UpdateRvStatusSignal : Signal
    {
    }
}

namespace TabTale.Publishing
{
    public interface IRewardedAds
    {
        bool IsAdReady();
    }

    /// <summary>
    /// The one IRewardedAds. A RequestRewardedAdsSignal is answered one frame later with
    /// RewardedAdResultSignal(Ready, the same data). Setting Ready (a test or the host) dispatches UpdateRvStatusSignal.
    /// </summary>
    public class RewardedAds : IRewardedAds
    {
        [Inject]
        public RequestRewardedAdsSignal requestRewardedAdsSignal { get; set; }

        [Inject]
        public RewardedAdResultSignal rewardedAdResultSignal { get; set; }

        [Inject]
        public UpdateRvStatusSignal updateRvStatusSignal { get; set; }

        private bool m_Ready = true;

        public bool Ready
        {
            get { return m_Ready; }
            set
            {
                if (m_Ready == value) { return; }
                m_Ready = value;
                updateRvStatusSignal.Dispatch();
            }
        }

        public bool IsAdReady()
        {
            return m_Ready;
        }

        [PostConstruct]
        public void ListenToRequests()
        {
            requestRewardedAdsSignal.AddListener(OnRequestRewardedAd);
        }

        private void OnRequestRewardedAd(GameElementData pData)
        {
            PsdkSingleton<PsdkEventSystem>.Instance.StartCoroutine(AnswerRequest(pData, m_Ready));
        }

        private IEnumerator AnswerRequest(GameElementData pData, bool pWatched)
        {
            Debug.Log("RewardedAds: " + pData.key + (pWatched ? " ad watched" : " no ad ready"));
            yield return null;
            rewardedAdResultSignal.Dispatch(pWatched, pData);
        }
    }
}
