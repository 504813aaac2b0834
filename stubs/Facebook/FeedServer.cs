// Stand-in for Facebook: an HTTP server on 127.0.0.1 (port 5080, or the one given) that plays a
// signed-in user who presses Share. GET /dialog/feed with app_id and redirect_uri records and prints
// the post (its description) and redirects to redirect_uri?post_id=N; any other address answers an
// empty page.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace Facebook
{
    public class FeedServer
    {
        readonly HttpListener listener = new HttpListener();

        public List<string> Posts { get; } = new List<string>();

        public FeedServer(int port)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            new FeedServer(port).Start();
            Console.WriteLine("Facebook stand-in on http://127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    Answer(listener.GetContext());
                }
            }) { IsBackground = true }.Start();
        }

        void Answer(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            if (context.Request.Url.AbsolutePath == "/dialog/feed" && query["app_id"] != null && query["redirect_uri"] != null)
            {
                int postId;
                lock (Posts)
                {
                    Posts.Add(query["description"]);
                    postId = Posts.Count;
                }
                Console.WriteLine("post " + postId + ": " + query["description"]);
                context.Response.Redirect(query["redirect_uri"] + "?post_id=" + postId);
            }
            context.Response.Close();
        }
    }
}
