// WebRequest and WebAvatar against a server on 127.0.0.1.
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using Five;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Five
{
    public class WebTests : Boot
    {
        private readonly LocalServer server = new LocalServer();

        public override void Dispose()
        {
            server.Dispose();
            base.Dispose();
        }

        private WebRequest.Result Send(string path, WWWForm form = null)
        {
            WebRequest.Result? result = null;
            if (form == null)
            {
                Singleton<WebRequest>.Instance.Send(server.Url + path, r => result = r);
            }
            else
            {
                Singleton<WebRequest>.Instance.Send(server.Url + path, form, r => result = r);
            }
            Assert.True(RunUntil(() => result != null));
            return result.Value;
        }

        [Fact]
        public void GetReadsPlainAndGzipBodiesAndPostSendsTheForm()
        {
            server.Route("/plain", "text/plain", (q, a) => Encoding.UTF8.GetBytes("{\"hello\":\"world\"}"));
            server.Route("/gzip", "application/octet-stream", (q, a) =>
            {
                MemoryStream mem = new MemoryStream();
                using (GZipStream gz = new GZipStream(mem, CompressionLevel.Fastest, true))
                {
                    gz.Write(Encoding.UTF8.GetBytes("zipped text"));
                }
                return mem.ToArray();
            });
            server.Route("/echo", "text/plain", (q, a) => Encoding.UTF8.GetBytes(new StreamReader(q.InputStream).ReadToEnd()));

            WebRequest.Result plain = Send("plain");
            Assert.True(plain.IsSuccess);
            Assert.Equal("world", plain.Dictionary["hello"]);
            Assert.Equal("zipped text", Send("gzip").Text);
            WWWForm form = new WWWForm();
            form.AddField("level", "7");
            Assert.Equal("level=7", Send("echo", form).Text);
            Assert.False(Send("missing").IsSuccess);
        }

        [Fact]
        public void ASlowServerTimesOutAndAnAbortedRequestNeverCallsBack()
        {
            server.Route("/slow", "text/plain", (q, a) => { Thread.Sleep(3000); return new byte[0]; });
            WebRequest.Result? timedOut = null;
            bool abortedCalled = false;
            Singleton<WebRequest>.Instance.Send(server.Url + "slow", r => timedOut = r);
            Singleton<WebRequest>.Instance.Send(server.Url + "slow?b", r => abortedCalled = true);
            Singleton<WebRequest>.Instance.Abort(server.Url + "slow?b");
            Engine.Run(WebRequest.Timeout + 1);
            Assert.Equal("timeout", timedOut.Value.Error);
            Assert.False(abortedCalled);
        }

        [Fact]
        public void AvatarShowsAnImageOrFollowsAJsonRedirectAndReusesTheCache()
        {
            Texture2D picture = new Texture2D(4, 3);
            byte[] png = picture.EncodeToPNG();
            server.Route("/a.png", "image/png", (q, a) => png);
            server.Route("/user.json", "application/json", (q, a) => Encoding.UTF8.GetBytes("{\"data\":{\"url\":\"" + server.Url + "a.png\"}}"));

            WebAvatar direct = new GameObject("avatar").AddComponent<WebAvatar>();
            direct.image = direct.gameObject.AddComponent<RawImage>();
            direct.Url = server.Url + "user.json";
            Assert.True(RunUntil(() => direct.image.texture != null));
            Assert.Equal(4, direct.image.texture.width);
            Assert.Equal(server.Url + "a.png", direct.Url);

            int hits = server.Hits;
            WebAvatar cached = new GameObject("again").AddComponent<WebAvatar>();
            cached.image = cached.gameObject.AddComponent<RawImage>();
            cached.Url = server.Url + "user.json";
            Assert.Same(direct.image.texture, cached.image.texture);
            Assert.Equal(hits, server.Hits);
        }

        [Fact]
        public void TwoLoadsOfOneUrlShareATextureAndEvictionSparesTheOneStillShown()
        {
            byte[] png = new Texture2D(4, 3).EncodeToPNG();
            for (int i = 0; i <= 25; i++)
            {
                server.Route("/" + i + ".png", "image/png", (q, a) => png);
            }
            WebAvatar first = Avatar("0.png");
            WebAvatar twin = Avatar("0.png");
            Assert.True(RunUntil(() => first.image.texture != null && twin.image.texture != null));
            Assert.Same(first.image.texture, twin.image.texture);

            for (int i = 1; i <= 25; i++)
            {
                WebAvatar other = Avatar(i + ".png");
                Assert.True(RunUntil(() => other.image.texture != null));
                other.gameObject.SetActive(false);
            }
            Assert.True(first.image.texture != null);
            int hits = server.Hits;
            WebAvatar evicted = Avatar("1.png");
            Assert.True(RunUntil(() => evicted.image.texture != null));
            Assert.Equal(hits + 1, server.Hits);
        }

        private WebAvatar Avatar(string path)
        {
            WebAvatar avatar = new GameObject(path).AddComponent<WebAvatar>();
            avatar.image = avatar.gameObject.AddComponent<RawImage>();
            avatar.Url = server.Url + path;
            return avatar;
        }
    }
}
